// Stand-in of the dispatch backend: the hub at /devices-hub (IDispatchingHub), driver side and operator side.
using System.Globalization;
using System.Runtime.CompilerServices;
using Evnolio.Mobile.Communications.Common.Models.Api;
using Evnolio.Mobile.Communications.Common.ResourceIdentifiers.Api;
using Evnolio.Mobile.Communications.Common.Services;
using Microsoft.AspNetCore.SignalR;

namespace Backend;

/// <summary>
/// Drivers (AgentType.Driver, group "mobile") are linked to their app key by the bearer token the client sends on
/// negotiate and on the transport request. Operators (group "management") may call the dispatcher's methods;
/// the console calls the same actions. Refused calls throw a HubException with the reason.
/// </summary>
public sealed class DispatchHub(BackendState state, DispatcherConsole dispatcher) : Hub, IDispatchingHub
{
    public async Task InitializeConnection(InitializeConnectionRequestModel request)
    {
        var type = request?.Type ?? AgentType.Driver;
        NotifyReconnectDetails details = null;
        await Do(o =>
        {
            Device d = null;
            if (type == AgentType.Driver)
            {
                d = state.DeviceForToken(BearerToken()) ?? throw new DispatchError("no valid bearer token");
            }
            state.Connections[Context.ConnectionId] = new HubClient { ConnectionId = Context.ConnectionId, AppKey = d?.AppKey, Type = type, Since = DateTime.UtcNow };
            if (d == null)
            {
                o.Line($"<- InitializeConnection from {Context.ConnectionId} as {type}");
                return;
            }
            details = state.ReconnectDetails(d, DateTime.UtcNow);
            o.Line($"<- InitializeConnection from {BackendState.Label(d)} as Driver");
            o.Line($"-> {Realtime.Commands.NotifyReconnectDetails} to {BackendState.Label(d)}: station {details.StationedDevice?.StationName ?? "-"}, "
                + $"penalty {details.ActivePenalty?.Code ?? "-"}, last message {details.LastMessageId ?? "-"}, last announcement {details.LastAnnouncementId ?? "-"}");
        }, "InitializeConnection");
        await Groups.AddToGroupAsync(Context.ConnectionId, type == AgentType.Driver ? Realtime.Groups.Mobile : Realtime.Groups.Management);
        if (details != null) await Clients.Caller.SendAsync(Realtime.Commands.NotifyReconnectDetails, details);
    }

    public override Task OnDisconnectedAsync(Exception exception)
    {
        HubClient client;
        Device d = null;
        lock (state.Gate)
        {
            if (state.Connections.Remove(Context.ConnectionId, out client) && client.AppKey != null) d = state.FindDeviceByKey(client.AppKey);
        }
        if (client != null) state.Log($"<- disconnected {(d != null ? BackendState.Label(d) : client.ConnectionId)}");
        return Task.CompletedTask;
    }

    // ---- driver side ------------------------------------------------------------------------

    public Task SendBid(SendBidRequestModel request) => Do(o =>
    {
        var d = Driver();
        var ride = state.FindRide(request.RideIdentifier) ?? throw new DispatchError($"no ride {request.RideIdentifier}");
        var details = $"{request.Minutes} min, {(request.Distance is decimal dist ? Num(dist) + " m" : "distance unknown")}";
        if (ride.Status == RideStatus.Confirmed && ride.Winner == d.AppKey)
        {
            // the app bids again on a ride it is re-creating (notifyRecreateRide)
            o.Line($"<- SendBid {ride.Id} from {BackendState.Label(d)}: {details} (repeat, ride already given to it)");
            return;
        }
        if (ride.Status != RideStatus.Bidding) throw new DispatchError($"ride {ride.Id} is {ride.Status}");
        if (!ride.Offered.Contains(d.AppKey)) throw new DispatchError($"ride {ride.Id} was not offered to {d.AppKey}");
        var bid = ride.Bids.FirstOrDefault(b => b.AppKey == d.AppKey);
        if (bid == null) ride.Bids.Add(bid = new Bid { AppKey = d.AppKey });
        bid.Minutes = request.Minutes;
        bid.Distance = request.Distance;
        bid.Latitude = request.Latitude;
        bid.Longitude = request.Longitude;
        bid.Time = DateTime.UtcNow;
        o.Line($"<- SendBid {ride.Id} from {BackendState.Label(d)}: {details}");
        dispatcher.ToCreator(ride, o, Realtime.Commands.NotifyBid, new NotifyBidResponseModel
        {
            RideIdentifier = ride.Id, DriverUserId = d.AppKey, CabLabel = d.CabLabel, DriverName = d.DriverName, CarRegistrationNumber = d.CarLicense,
            Minutes = request.Minutes, Latitude = request.Latitude ?? d.Latitude ?? 0, Longitude = request.Longitude ?? d.Longitude ?? 0,
            Distance = request.Distance, SecondsInStation = d.StationId == null ? 0 : (int)(DateTime.UtcNow - d.LastStationed).TotalSeconds,
        }, $"{BackendState.Label(d)} bids {request.Minutes} min");
    });

    public Task ChangeBid(ChangeBidRequestModel request) => Do(o =>
    {
        var d = Driver();
        var ride = state.FindRide(request.RideIdentifier) ?? throw new DispatchError($"no ride {request.RideIdentifier}");
        if (ride.Status != RideStatus.Bidding) throw new DispatchError($"ride {ride.Id} is {ride.Status}");
        var bid = ride.Bids.FirstOrDefault(b => b.AppKey == d.AppKey) ?? throw new DispatchError($"{d.AppKey} has not bid on {ride.Id}");
        bid.Minutes = request.Minutes;
        bid.Time = DateTime.UtcNow;
        o.Line($"<- ChangeBid {ride.Id} from {BackendState.Label(d)}: {request.Minutes} min");
        dispatcher.ToCreator(ride, o, Realtime.Commands.NotifyChangeBid,
            new NotifyChangeBidResponseModel { RideIdentifier = ride.Id, DriverUserId = d.AppKey, Minutes = request.Minutes },
            $"{BackendState.Label(d)} now {request.Minutes} min");
    });

    public Task AcknowledgeConfirmation(AcknowledgeConfirmationRequestModel request) => Do(o =>
    {
        var d = Driver();
        var ride = GivenTo(d, request.RideIdentifier);
        ride.ConfirmationAcknowledged = DateTime.UtcNow;
        o.Line($"<- AcknowledgeConfirmation {ride.Id} from {BackendState.Label(d)}");
        dispatcher.ToCreator(ride, o, Realtime.Commands.NotifyAcknowledgeConfirmation,
            new NotifyAcknowledgeConfirmationResponseModel { RideIdentifier = ride.Id, DriverUserId = d.AppKey, Timestamp = ride.ConfirmationAcknowledged.Value },
            $"{BackendState.Label(d)} acknowledged");
    });

    public Task SendArrivalNotification(ArrivalNotificationRequestModel request) => Do(o =>
    {
        var d = Driver();
        var ride = GivenTo(d, request.RideIdentifier);
        ride.Arrived = DateTime.UtcNow;
        o.Line($"<- SendArrivalNotification {ride.Id} from {BackendState.Label(d)}");
        dispatcher.ToCreator(ride, o, Realtime.Commands.NotifyArrival, new NotifyArrivalResponseModel { RideIdentifier = ride.Id }, $"{BackendState.Label(d)} arrived");
    });

    public Task UpdateListeningStatus(UpdateListeningStatusRequestModel request) => Do(o =>
    {
        var d = Driver();
        d.Listening = request.IsListeningForBids;
        o.Line($"<- UpdateListeningStatus from {BackendState.Label(d)}: {(d.Listening ? "listening" : "not listening")}");
    });

    public Task UpdateCurrentLocation(UpdatePositionRequestModel request) => Do(o =>
    {
        var d = Driver();
        var now = DateTime.UtcNow;
        d.Latitude = request.Latitude;
        d.Longitude = request.Longitude;
        d.GpsAccuracy = request.GpsAccuracy;
        d.IsFromMockProvider = request.IsFromMockProvider;
        d.PositionTime = now;
        if (d.Listening != request.IsListeningForBids)
        {
            d.Listening = request.IsListeningForBids;
            o.Line($"<- UpdateCurrentLocation from {BackendState.Label(d)}: {(d.Listening ? "listening" : "not listening")}");
        }
        dispatcher.SetStation(d, state.StationAt(request.Latitude, request.Longitude), now, o, quietUpdate: true);
    });

    /// <summary>Re-delivers the driver's confirmed ride as notifyRecreateRide (a notifyConfirmBidder would make the app ask again).</summary>
    public Task AskForConfirmationResending() => Do(o =>
    {
        var d = Driver();
        var ride = state.Rides.LastOrDefault(r => r.Winner == d.AppKey && r.Status == RideStatus.Confirmed);
        if (ride == null)
        {
            o.Line($"<- AskForConfirmationResending from {BackendState.Label(d)}: no ride given to it");
            return;
        }
        o.Line($"<- AskForConfirmationResending from {BackendState.Label(d)}");
        var minutes = ride.Bids.FirstOrDefault(b => b.AppKey == d.AppKey)?.Minutes ?? 0;
        dispatcher.SendTo(d, o, Realtime.Commands.NotifyRecreateRide, ride.Id, $": {minutes} min", new RecreateRideResponseModel
        {
            RideIdentifier = ride.Id, InitiatorType = ride.InitiatorType, ClientName = ride.ClientName, Address = ride.Address, Comments = ride.Comments,
            Option = ride.Option, Latitude = ride.Latitude, Longitude = ride.Longitude, HasExactLocation = ride.HasExactLocation, OriginalMinutes = minutes,
            Destination = ride.Destination ?? new DestinationModel
            {
                Address = ride.Address, Latitude = ride.Latitude, Longitude = ride.Longitude, HasExactLocation = ride.HasExactLocation,
            },
        });
    });

    // ---- both sides -------------------------------------------------------------------------

    public Task SendMessage(MessageRequestModel request) => Do(o =>
    {
        if (IsOperator()) { dispatcher.SendMessage(request, o); return; }
        var d = Driver();
        var rideId = string.Equals(request.Context?.ContextType, "ride", StringComparison.OrdinalIgnoreCase) ? request.Context.ContextIdentifier : null;
        dispatcher.ReceiveDriverMessage(d, rideId, request.TextContent ?? request.Content, null, o);
    });

    public Task SendMessageReadReceipts(DispatchMessageReadReceipt request) => Do(o =>
    {
        if (IsOperator()) dispatcher.SendReadReceipts(request, o);
        else dispatcher.ReceiveReadReceipts(Driver(), request.MessageUniqueIdentifiers, o);
    });

    // ---- operator side (the console does the same) -----------------------------------------------

    public async Task<CreateRideResultModel> CreateRide(CreateRideRequestModel request)
    {
        CreateRideResultModel result = null;
        await Do(o => result = dispatcher.CreateRide(request, Operator(), o));
        return result;
    }

    public Task UpdateRide(UpdateRideRequestModel request) => Do(o => { Operator(); dispatcher.UpdateRide(request, o); });
    public Task CancelRide(CancelRideRequestModel request) => Do(o => { Operator(); dispatcher.CancelRide(request, o); });
    public Task AcknowledgeBid(AcknowledgeBidRequestModel request) => Do(o => { Operator(); dispatcher.AcknowledgeBid(request, o); });
    public Task ConfirmBidder(ConfirmBidderRequestModel request) => Do(o => { Operator(); dispatcher.ConfirmBidder(request, o); });
    public Task CloseRide(CloseRideRequestModel request) => Do(o => { Operator(); dispatcher.CloseRide(request, o); });
    public Task SendAnnouncement(AnnouncementRequestModel request) => Do(o => { Operator(); dispatcher.SendAnnouncement(request, o); });
    public Task RequireEventLogDump(RequireEventLogDumpModel request) => Do(o => { Operator(); dispatcher.RequireEventLogDump(request, o); });

    // ---- helpers -------------------------------------------------------------------------------

    /// <summary>Runs an action under the state lock, sends what it queued, then journals its lines.</summary>
    private async Task Do(Action<Outbox> action, [CallerMemberName] string method = null)
    {
        var o = new Outbox();
        try
        {
            lock (state.Gate) action(o);
        }
        catch (DispatchError e)
        {
            foreach (var line in o.Lines) state.Log(line);
            state.Log($"<- {method} from {Caller()} refused: {e.Message}");
            throw new HubException(e.Message);
        }
        await dispatcher.FlushAsync(o);
        foreach (var line in o.Lines) state.Log(line);
    }

    private string Caller()
    {
        lock (state.Gate)
        {
            var key = state.Connections.GetValueOrDefault(Context.ConnectionId)?.AppKey ?? state.DeviceForToken(BearerToken())?.AppKey;
            return key != null ? BackendState.Label(state.FindDeviceByKey(key)) : Context.ConnectionId;
        }
    }

    /// <summary>The bearer token of the connection's HTTP request (header; access_token query for browsers).</summary>
    private string BearerToken()
    {
        var request = Context.GetHttpContext()?.Request;
        var header = request?.Headers.Authorization.ToString();
        if (header != null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return header["Bearer ".Length..].Trim();
        var query = request?.Query["access_token"].ToString();
        return string.IsNullOrEmpty(query) ? null : query;
    }

    private bool IsOperator() => state.Connections.GetValueOrDefault(Context.ConnectionId) is { AppKey: null };

    /// <summary>The calling driver's device: from InitializeConnection, else from the token.</summary>
    private Device Driver()
    {
        var client = state.Connections.GetValueOrDefault(Context.ConnectionId);
        if (client != null && client.AppKey == null) throw new DispatchError("only drivers call this");
        return state.FindDeviceByKey(client?.AppKey) ?? state.DeviceForToken(BearerToken()) ?? throw new DispatchError("no valid bearer token");
    }

    private string Operator() => IsOperator() ? Context.ConnectionId : throw new DispatchError("only operators call this");

    private Ride GivenTo(Device d, string rideId)
    {
        var ride = state.FindRide(rideId) ?? throw new DispatchError($"no ride {rideId}");
        if (ride.Winner != d.AppKey) throw new DispatchError($"ride {ride.Id} was not given to {d.AppKey}");
        if (ride.Status != RideStatus.Confirmed) throw new DispatchError($"ride {ride.Id} is {ride.Status}");
        return ride;
    }

    private static string Num(decimal d) => d.ToString(CultureInfo.InvariantCulture);
}
