// Stand-in of the dispatch backend: the dispatcher's console (a plain stand-in of the dispatcher's web app) and the dispatcher-side actions.
using System.Globalization;
using System.Text;
using Evnolio.Mobile.Communications.Common.Models.Api;
using Evnolio.Mobile.Communications.Common.ResourceIdentifiers.Api;
using Microsoft.AspNetCore.SignalR;

namespace Backend;

/// <summary>A refused action; the console prints it as "error: ...", the hub throws it as a HubException.</summary>
internal sealed class DispatchError(string message) : Exception(message);

/// <summary>What one action prints and the hub messages it sends, sent once the state lock is released.</summary>
internal sealed class Outbox
{
    public List<string> Lines { get; } = new();
    public List<(IReadOnlyList<string> Connections, string Group, string Method, object[] Args)> Sends { get; } = new();
    public void Line(string line) => Lines.Add(line);
    public void Send(IReadOnlyList<string> connections, string method, params object[] args)
    {
        if (connections.Count > 0) Sends.Add((connections, null, method, args));
    }
    public void SendGroup(string group, string method, params object[] args) => Sends.Add((null, group, method, args));
}

/// <summary>
/// The dispatcher's side. <see cref="Run"/> runs one console command and returns what it printed: one line
/// per hub message sent ("-> method subject to APPKEY (CAB): details"), per change ("= ..."), or "error: ...".
/// The hub calls the same actions for operator connections and for what drivers send to the dispatcher.
/// </summary>
public sealed class DispatcherConsole(BackendState state, IHubContext<DispatchHub> hub)
{
    public const string DefaultConfirmReason = "Comandă atribuită altui coleg";
    public const string DefaultCancelReason = "Comandă anulată de dispecerat";
    public const string ClientPhonePrefix = "Apelați clientul telefonic: ";

    public static readonly string[] Commands =
    {
        "help                                    this list",
        "devices                                 the devices: app key, cab, nano code, state, connection, listening, position, station, penalty",
        "rides                                   the rides: state, address, drivers offered, bids, winner",
        "stations                                the stations and the cabs in them",
        "activate DEVICE [CAB]                   activate a device (and give it a cab label); notifyIdentifierStatusChange",
        "deactivate DEVICE [REASON...]           deactivate a device; notifyIdentifierStatusChange",
        "set DEVICE FLAG true|false              set updated, supervisor, extra-info-needed, cab-station-peek-time, cab-station-peek-position,",
        "                                        allow-assignment-observation, phonecall-allowed or proxied-phonecall-allowed; notifyIdentifierStatusChange",
        "ride LAT LON [KEY=VALUE...] ADDRESS...  create a ride and offer it (notifyRide) to the listening drivers; keys: id, client, phone,",
        "                                        comments, option, initiator, station (offer only to that station's cabs), exact=true|false",
        "tick RIDE SECONDS                       tickRide to the drivers offered the ride (participants = bids so far)",
        "ack RIDE DEVICE yes|no [MESSAGE...]     notifyAcknowledgeBid to a driver that bid",
        "confirm RIDE DEVICE [MESSAGE...]        give the ride (also a confirmed one) to a driver that bid: notifyConfirmBidder to every driver offered it",
        "cancel RIDE [REASON...]                 notifyConfirmBidder (cancelled) to every driver offered the ride",
        "msg DEVICE TEXT...                      dispatch message to a driver (notifyMessageV2, dispatch-communication)",
        "ridemsg RIDE [audio=true] TEXT...       ride message from the dispatcher to the ride's driver (notifyMessageV2, ride); audio=true: with a voice recording",
        "clientmsg RIDE [audio=true] TEXT...     ride message from the ride's client to its driver",
        "contact RIDE                            let the driver call the client: ride message \"Apelați clientul telefonic: <phone>\"",
        "read DEVICE                             read the driver's unread messages: notifyReadReceipts",
        "announce all|DEVICE [audio=true] TEXT...  announcement to every driver or to one cab (broadcastAnnouncement); audio=true: with a voice recording",
        "penalty DEVICE CODE MINUTES [NAME...]   penalty from now for MINUTES; notifyPenaltyChange",
        "lift DEVICE                             lift the penalty; notifyPenaltyChange",
        "eventlog DEVICE                         ask the app for its event log (notifyRequireEventLogDump)",
        "join DEVICE STATION                     put the cab in a station (notifyDeviceStationChangeJoin)",
        "leave DEVICE                            take the cab out of its station (notifyDeviceStationChangeLeave)",
    };

    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>Runs one command line and returns what it printed (lines ending in "\n").</summary>
    public string Run(string commandLine) => Task.Run(() => RunAsync(commandLine)).GetAwaiter().GetResult();

    public async Task<string> RunAsync(string commandLine)
    {
        var o = new Outbox();
        try
        {
            lock (state.Gate) Execute(Tokenize(commandLine ?? ""), o);
        }
        catch (DispatchError e)
        {
            o.Line("error: " + e.Message);
        }
        await FlushAsync(o);
        return o.Lines.Count == 0 ? "" : string.Join("\n", o.Lines) + "\n";
    }

    internal async Task FlushAsync(Outbox o)
    {
        foreach (var s in o.Sends)
        {
            var clients = s.Group != null ? hub.Clients.Group(s.Group) : hub.Clients.Clients(s.Connections);
            await clients.SendCoreAsync(s.Method, s.Args);
        }
    }

    // ---- the command line -----------------------------------------------------------------

    private static List<string> Tokenize(string line)
    {
        var tokens = new List<string>();
        var current = new StringBuilder();
        bool quoted = false, any = false;
        foreach (var c in line)
        {
            if (c == '"') { quoted = !quoted; any = true; }
            else if (char.IsWhiteSpace(c) && !quoted)
            {
                if (any) tokens.Add(current.ToString());
                current.Clear(); any = false;
            }
            else { current.Append(c); any = true; }
        }
        if (any) tokens.Add(current.ToString());
        return tokens;
    }

    private void Execute(List<string> t, Outbox o)
    {
        if (t.Count == 0) return;
        string Arg(int i, string what) => i < t.Count ? t[i] : throw new DispatchError($"missing {what} (see help)");
        string Rest(int i) => string.Join(" ", t.Skip(i));
        string RestRequired(int i, string what) => i < t.Count ? Rest(i) : throw new DispatchError($"missing {what} (see help)");
        Device Dev(int i) => state.FindDevice(Arg(i, "DEVICE")) ?? throw new DispatchError($"no device {t[i]}");
        Ride Rid(int i) => state.FindRide(Arg(i, "RIDE")) ?? throw new DispatchError($"no ride {t[i]}");
        var now = DateTime.UtcNow;

        switch (t[0].ToLowerInvariant())
        {
            case "help":
                foreach (var line in Commands) o.Line(line);
                break;
            case "devices":
                foreach (var d in state.Devices) o.Line(Describe(d, now));
                break;
            case "rides":
                if (state.Rides.Count == 0) o.Line("no rides");
                foreach (var r in state.Rides)
                {
                    o.Line($"{r.Id} {r.Status} \"{r.Address}\" ({Num(r.Latitude)}, {Num(r.Longitude)}) client {r.ClientName} {r.ClientPhone}; "
                        + $"offered {List(r.Offered)}; bids {List(r.Bids.Select(b => $"{b.AppKey}:{b.Minutes}"))}; winner {r.Winner ?? "-"}"
                        + (r.Arrived != null ? "; arrived" : "") + (r.WindowClosed != null ? "; window closed" : ""));
                }
                break;
            case "stations":
                foreach (var s in state.Stations)
                {
                    var cabs = state.Devices.Where(d => d.StationId == s.Id).Select(d => d.CabLabel);
                    o.Line($"{s.Id} {s.Name} ({Num(s.CentroidLatitude)}, {Num(s.CentroidLongitude)}, {s.Radius.ToString(Inv)} m): {List(cabs)}");
                }
                break;
            case "activate":
                Activate(Dev(1), t.Count > 2 ? Rest(2) : null, o);
                break;
            case "deactivate":
                Deactivate(Dev(1), Rest(2), o);
                break;
            case "set":
                SetFlag(Dev(1), Arg(2, "FLAG"), Bool(Arg(3, "true|false")), o);
                break;
            case "ride":
                CreateRide(ParseRide(t), null, o);
                break;
            case "tick":
                UpdateRide(new UpdateRideRequestModel { RideIdentifier = Rid(1).Id, SecondsLeft = short.Parse(Arg(2, "SECONDS"), Inv) }, o);
                break;
            case "ack":
                AcknowledgeBid(new AcknowledgeBidRequestModel
                {
                    RideIdentifier = Rid(1).Id, DriverUserId = Dev(2).AppKey, Resolution = Bool(Arg(3, "yes|no")), Message = t.Count > 4 ? Rest(4) : null,
                }, o);
                break;
            case "confirm":
                ConfirmBidder(new ConfirmBidderRequestModel { RideIdentifier = Rid(1).Id, DriverUserId = Dev(2).AppKey, Message = Rest(3) }, o);
                break;
            case "cancel":
                CancelRide(new CancelRideRequestModel { RideIdentifier = Rid(1).Id, Reason = Rest(2) }, o);
                break;
            case "msg":
            {
                var d = Dev(1);
                SendMessage(new MessageRequestModel
                {
                    Destination = d.CabLabel, SenderType = "dispatch", SenderName = BackendState.DispatchName,
                    Context = new MessageContext { ContextType = "dispatch-communication" }, TextContent = RestRequired(2, "TEXT"),
                }, o);
                break;
            }
            case "ridemsg":
            case "clientmsg":
            {
                var r = Rid(1);
                var fromClient = t[0].Equals("clientmsg", StringComparison.OrdinalIgnoreCase);
                var audio = t.Count > 2 && t[2].Equals("audio=true", StringComparison.OrdinalIgnoreCase);
                SendMessage(new MessageRequestModel
                {
                    SenderType = fromClient ? "client" : "dispatch", SenderName = fromClient ? r.ClientName : BackendState.DispatchName,
                    Context = new MessageContext { ContextType = "ride", ContextIdentifier = r.Id }, TextContent = RestRequired(audio ? 3 : 2, "TEXT"), HasAudio = audio,
                }, o);
                break;
            }
            case "contact":
            {
                var r = Rid(1);
                if (string.IsNullOrWhiteSpace(r.ClientPhone)) throw new DispatchError($"ride {r.Id} has no client phone");
                SendMessage(new MessageRequestModel
                {
                    SenderType = "dispatch", SenderName = BackendState.DispatchName,
                    Context = new MessageContext { ContextType = "ride", ContextIdentifier = r.Id },
                    // the app takes the number from after "Apelați clientul telefonic: " (live) or from after that and a new line (history)
                    TextContent = ClientPhonePrefix + "\n" + r.ClientPhone,
                }, o);
                break;
            }
            case "read":
            {
                var d = Dev(1);
                var unread = state.Messages.Where(m => m.AppKey == d.AppKey && m.From == Author.Driver && m.FirstRead == null).Select(m => m.Id).ToList();
                if (unread.Count == 0) o.Line($"= no unread messages from {BackendState.Label(d)}");
                else SendReadReceipts(new DispatchMessageReadReceipt { MessageUniqueIdentifiers = unread, Recipient = d.AppKey }, o);
                break;
            }
            case "announce":
            {
                var to = Arg(1, "all|DEVICE");
                var audio = t.Count > 2 && t[2].Equals("audio=true", StringComparison.OrdinalIgnoreCase);
                SendAnnouncement(new AnnouncementRequestModel
                {
                    Destination = to.Equals("all", StringComparison.OrdinalIgnoreCase) ? null : to, Message = RestRequired(audio ? 3 : 2, "TEXT"), HasAudio = audio,
                }, o);
                break;
            }
            case "penalty":
            {
                var d = Dev(1);
                var code = Arg(2, "CODE");
                if (!double.TryParse(Arg(3, "MINUTES"), NumberStyles.Float, Inv, out var minutes) || minutes <= 0)
                    throw new DispatchError("MINUTES must be a positive number");
                d.Penalty = new Penalty { Code = code, Name = t.Count > 4 ? Rest(4) : code, Start = now, End = now.AddMinutes(minutes) };
                o.Line($"= penalty {code} on {BackendState.Label(d)} until {d.Penalty.End:yyyy-MM-ddTHH:mm:ssZ}");
                SendTo(d, o, Realtime.Commands.NotifyPenaltyChange, null, "", new PenaltyChangeResponseModel { CabLabel = d.CabLabel });
                break;
            }
            case "lift":
            {
                var d = Dev(1);
                if (d.Penalty == null) throw new DispatchError($"{BackendState.Label(d)} has no penalty");
                d.Penalty = null;
                o.Line($"= penalty lifted on {BackendState.Label(d)}");
                SendTo(d, o, Realtime.Commands.NotifyPenaltyChange, null, "", new PenaltyChangeResponseModel { CabLabel = d.CabLabel });
                break;
            }
            case "eventlog":
                RequireEventLogDump(new RequireEventLogDumpModel { DriverUserId = Dev(1).AppKey }, o);
                break;
            case "join":
            {
                var d = Dev(1);
                SetStation(d, state.FindStation(RestRequired(2, "STATION")) ?? throw new DispatchError($"no station {Rest(2)}"), now, o, quietUpdate: false);
                break;
            }
            case "leave":
            {
                var d = Dev(1);
                if (d.StationId == null) throw new DispatchError($"{BackendState.Label(d)} is in no station");
                SetStation(d, null, now, o, quietUpdate: false);
                break;
            }
            default:
                throw new DispatchError($"unknown command {t[0]} (type help)");
        }
    }

    private CreateRideRequestModel ParseRide(List<string> t)
    {
        if (t.Count < 4) throw new DispatchError("usage: ride LAT LON [KEY=VALUE...] ADDRESS...");
        if (!decimal.TryParse(t[1], NumberStyles.Float, Inv, out var lat) || !decimal.TryParse(t[2], NumberStyles.Float, Inv, out var lon))
            throw new DispatchError("LAT and LON must be numbers, e.g. 44.1809 28.6348");
        var req = new CreateRideRequestModel
        {
            Latitude = lat, Longitude = lon, InitiatorType = "dispatch-operator", InitiatorVersion = "console", ClientName = "Client", HasExactLocation = true,
        };
        var i = 3;
        for (; i < t.Count; i++)
        {
            var eq = t[i].IndexOf('=');
            if (eq <= 0) break;
            var value = t[i][(eq + 1)..];
            switch (t[i][..eq].ToLowerInvariant())
            {
                case "id": req.RideIdentifier = value; break;
                case "client": req.ClientName = value; break;
                case "phone": req.ClientPhone = value; break;
                case "comments": req.Comments = value; break;
                case "option": req.Option = value; break;
                case "initiator": req.InitiatorType = value; break;
                case "exact": req.HasExactLocation = Bool(value); break;
                case "station": req.StationId = (state.FindStation(value) ?? throw new DispatchError($"no station {value}")).Id; break;
                default: throw new DispatchError($"unknown key {t[i][..eq]} (keys: id, client, phone, comments, option, initiator, station, exact)");
            }
        }
        req.Address = string.Join(" ", t.Skip(i));
        if (string.IsNullOrWhiteSpace(req.Address)) throw new DispatchError("missing ADDRESS");
        return req;
    }

    // ---- devices ---------------------------------------------------------------------------

    internal void Activate(Device d, string cabLabel, Outbox o)
    {
        lock (state.Gate)
        {
            if (!string.IsNullOrWhiteSpace(cabLabel))
            {
                if (state.Devices.Any(x => x != d && string.Equals(x.CabLabel, cabLabel, StringComparison.OrdinalIgnoreCase)))
                    throw new DispatchError($"cab label {cabLabel} is taken");
                d.CabLabel = cabLabel;
            }
            d.Activated = true;
            d.Deactivated = false;
            d.DeactivationReason = null;
            o.Line($"= {BackendState.Label(d)} activated");
            SendTo(d, o, Realtime.Commands.NotifyIdentifierStatusChange, null, "", new IdentifierStatusChangeResponseModel { CabLabel = d.CabLabel });
        }
    }

    internal void Deactivate(Device d, string reason, Outbox o)
    {
        lock (state.Gate)
        {
            reason = string.IsNullOrWhiteSpace(reason) ? "Dezactivat de dispecerat" : reason;
            // the app reads any verify answer containing its app key as "active"
            if (reason.Contains(d.AppKey)) throw new DispatchError("the reason must not contain the app key");
            d.Deactivated = true;
            d.DeactivationReason = reason;
            o.Line($"= {BackendState.Label(d)} deactivated: {reason}");
            SendTo(d, o, Realtime.Commands.NotifyIdentifierStatusChange, null, "", new IdentifierStatusChangeResponseModel { CabLabel = d.CabLabel });
        }
    }

    internal void SetFlag(Device d, string flag, bool value, Outbox o)
    {
        lock (state.Gate)
        {
            switch (flag.ToLowerInvariant())
            {
                case "updated": d.Updated = value; break;
                case "supervisor": case "is-supervisor": d.Supervisor = value; break;
                case "extra-info-needed": d.ExtraInfoNeeded = value; break;
                case "cab-station-peek-time": d.CabStationPeekTime = value; break;
                case "cab-station-peek-position": d.CabStationPeekPosition = value; break;
                case "allow-assignment-observation": d.AllowAssignmentObservation = value; break;
                case "phonecall-allowed": d.PhonecallAllowed = value; break;
                case "proxied-phonecall-allowed": d.ProxiedPhonecallAllowed = value; break;
                default: throw new DispatchError($"unknown flag {flag} (see help)");
            }
            o.Line($"= {BackendState.Label(d)} {flag.ToLowerInvariant()} {(value ? "true" : "false")}");
            SendTo(d, o, Realtime.Commands.NotifyIdentifierStatusChange, null, "", new IdentifierStatusChangeResponseModel { CabLabel = d.CabLabel });
        }
    }

    /// <summary>Station join / update / leave for a cab (from the console or from its position).</summary>
    internal void SetStation(Device d, Station s, DateTime now, Outbox o, bool quietUpdate)
    {
        lock (state.Gate)
        {
            if (s == null)
            {
                if (d.StationId == null) return;
                var old = state.Stations.FirstOrDefault(x => x.Id == d.StationId)?.Name;
                d.StationId = null;
                SendTo(d, o, Realtime.Commands.NotifyDeviceStationChangeLeave, null, $": left {old}", d.AppKey);
            }
            else if (d.StationId == s.Id)
            {
                d.LastStationUpdate = now;
                var line = SendTo(d, o, Realtime.Commands.NotifyDeviceStationChangeUpdate, null, $": {s.Name}", d.AppKey, state.StationedDeviceView(d, now));
                if (quietUpdate) o.Lines.Remove(line);
            }
            else
            {
                d.StationId = s.Id;
                d.LastStationed = d.LastStationUpdate = now;
                SendTo(d, o, Realtime.Commands.NotifyDeviceStationChangeJoin, null, $": {s.Name}", d.AppKey, state.StationedDeviceView(d, now));
            }
        }
    }

    // ---- rides -----------------------------------------------------------------------------

    internal CreateRideResultModel CreateRide(CreateRideRequestModel req, string creatorConnection, Outbox o)
    {
        lock (state.Gate)
        {
            var now = DateTime.UtcNow;
            var id = string.IsNullOrWhiteSpace(req.RideIdentifier) ? state.NewRideId() : req.RideIdentifier;
            if (state.FindRide(id) != null) throw new DispatchError($"ride {id} exists");
            var station = req.StationId == null ? null : state.Stations.FirstOrDefault(s => s.Id == req.StationId) ?? throw new DispatchError($"no station {req.StationId}");
            var ride = new Ride
            {
                Id = id, Creator = creatorConnection, InitiatorType = req.InitiatorType ?? "dispatch-operator", ClientName = req.ClientName,
                ClientPhone = req.ClientPhone, Address = req.Address, Destination = req.Destination, Comments = req.Comments, Option = req.Option,
                Latitude = req.Latitude, Longitude = req.Longitude, HasExactLocation = req.HasExactLocation, StationId = station?.Id, Created = now,
            };
            state.Rides.Add(ride);

            var recipients = state.Devices.Where(d => d.Activated && !d.Deactivated && d.Listening && state.IsConnected(d)
                && !(d.Penalty?.IsActive(now) ?? false) && (station == null || d.StationId == station.Id)).ToList();
            foreach (var d in recipients.Where(d => d.Latitude != null && d.Longitude != null))
            {
                var straight = BackendState.DistanceMetres(d.Latitude.Value, d.Longitude.Value, ride.Latitude, ride.Longitude);
                var (routed, seconds) = BackendState.RouteEstimate(straight);
                ride.Distances.Add(new DeviceDistanceInfo { DeviceAppCode = d.AppKey, StraightDistance = (decimal)Math.Round(straight), RoutedDistance = routed, RoutedDuration = seconds });
            }
            decimal? inStationDistance = req.StationDistance, inStationDuration = req.StationDuration;
            if (station != null && (inStationDistance == null || inStationDuration == null))
            {
                var (routed, seconds) = BackendState.RouteEstimate(BackendState.DistanceMetres(station.CentroidLatitude, station.CentroidLongitude, ride.Latitude, ride.Longitude));
                inStationDistance ??= routed;
                inStationDuration ??= seconds;
            }
            var offer = new CreateRideResponseModel
            {
                RideIdentifier = id, Retry = req.RetryCount ?? 0, InitiatorType = ride.InitiatorType, ClientName = ride.ClientName, Address = ride.Address,
                Comments = ride.Comments, Option = ride.Option, Destination = ride.Destination, Latitude = ride.Latitude, Longitude = ride.Longitude,
                HasExactLocation = ride.HasExactLocation, InStation = station != null,
                DistanceInfo = new DistanceInfo { InStationDistance = inStationDistance, InStationDuration = inStationDuration, DeviceDistances = ride.Distances },
            };
            o.Line($"= ride {id} at \"{ride.Address}\" ({Num(ride.Latitude)}, {Num(ride.Longitude)})"
                + (station != null ? $" in station {station.Name}" : "") + $": offered to {recipients.Count} listening driver(s)");
            foreach (var d in recipients)
            {
                ride.Offered.Add(d.AppKey);
                var dd = ride.Distances.FirstOrDefault(x => x.DeviceAppCode == d.AppKey);
                SendTo(d, o, Realtime.Commands.NotifyRide, id, dd == null ? ": position unknown" : $": {Num(dd.StraightDistance)} m straight, {Num(dd.RoutedDistance.Value)} m, {Num(dd.RoutedDuration.Value)} s", offer);
            }
            return new CreateRideResultModel { RideIdentifier = id, CurrentRetry = (short)offer.Retry, CurrentRecipients = (short)recipients.Count, IsPropagated = recipients.Count > 0 };
        }
    }

    internal void UpdateRide(UpdateRideRequestModel req, Outbox o)
    {
        lock (state.Gate)
        {
            var ride = Bidding(req.RideIdentifier);
            ride.SecondsLeft = req.SecondsLeft;
            var tick = new UpdateRideResponseModel { RideIdentifier = ride.Id, SecondsLeft = req.SecondsLeft, Participants = (short)ride.Bids.Count };
            if (ride.Offered.Count == 0) o.Line($"= ride {ride.Id} was offered to nobody");
            foreach (var d in Offered(ride))
                SendTo(d, o, Realtime.Commands.TickRide, ride.Id, $": {tick.SecondsLeft} s left, {tick.Participants} participant(s)", tick);
        }
    }

    internal void AcknowledgeBid(AcknowledgeBidRequestModel req, Outbox o)
    {
        lock (state.Gate)
        {
            var ride = Ride(req.RideIdentifier);
            var d = state.FindDevice(req.DriverUserId) ?? throw new DispatchError($"no device {req.DriverUserId}");
            var bid = ride.Bids.FirstOrDefault(b => b.AppKey == d.AppKey) ?? throw new DispatchError($"{BackendState.Label(d)} has not bid on {ride.Id}");
            bid.Resolution = req.Resolution;
            SendTo(d, o, Realtime.Commands.NotifyAcknowledgeBid, ride.Id, $": {(req.Resolution ? "yes" : "no")} {req.Message}".TrimEnd(),
                new NotifyAcknowledgeBidResponseModel { RideIdentifier = ride.Id, Resolution = req.Resolution, Message = req.Message });
        }
    }

    internal void ConfirmBidder(ConfirmBidderRequestModel req, Outbox o)
    {
        lock (state.Gate)
        {
            var ride = Ride(req.RideIdentifier);
            if (ride.Status is not (RideStatus.Bidding or RideStatus.Confirmed)) throw new DispatchError($"ride {ride.Id} is {ride.Status}");
            var winner = state.FindDevice(req.DriverUserId) ?? throw new DispatchError($"no device {req.DriverUserId}");
            if (ride.Bids.All(b => b.AppKey != winner.AppKey)) throw new DispatchError($"{BackendState.Label(winner)} has not bid on {ride.Id}");
            ride.Status = RideStatus.Confirmed;
            ride.Winner = winner.AppKey;
            ride.Confirmed = DateTime.UtcNow;
            o.Line($"= ride {ride.Id} given to {BackendState.Label(winner)}");
            var note = new NotifyConfirmBidderResponseModel
            {
                RideIdentifier = ride.Id, IsCancelled = false, DriverUserId = winner.AppKey, CabLabel = winner.CabLabel,
                Reason = string.IsNullOrWhiteSpace(req.Message) ? DefaultConfirmReason : req.Message, AdditionalReason = req.Details,
            };
            foreach (var d in Offered(ride))
                SendTo(d, o, Realtime.Commands.NotifyConfirmBidder, ride.Id, $": winner {BackendState.Label(winner)}", note);
        }
    }

    internal void CancelRide(CancelRideRequestModel req, Outbox o)
    {
        lock (state.Gate)
        {
            var ride = Ride(req.RideIdentifier);
            if (ride.Status is not (RideStatus.Bidding or RideStatus.Confirmed)) throw new DispatchError($"ride {ride.Id} is {ride.Status}");
            var wasConfirmed = ride.Status == RideStatus.Confirmed;
            ride.Status = RideStatus.Cancelled;
            ride.CancelReason = string.IsNullOrWhiteSpace(req.Reason) ? DefaultCancelReason : req.Reason;
            o.Line($"= ride {ride.Id} cancelled: {ride.CancelReason}");
            var note = new NotifyConfirmBidderResponseModel
            {
                RideIdentifier = ride.Id, IsCancelled = true, DriverUserId = wasConfirmed ? "[CANCEL]" : null,
                Reason = ride.CancelReason, AdditionalReason = req.AdditionalReason,
            };
            foreach (var d in Offered(ride))
                SendTo(d, o, Realtime.Commands.NotifyConfirmBidder, ride.Id, wasConfirmed ? ": cancelled ([CANCEL])" : ": cancelled", note);
        }
    }

    internal void CloseRide(CloseRideRequestModel req, Outbox o)
    {
        lock (state.Gate)
        {
            var ride = Ride(req.RideIdentifier);
            if (ride.Status != RideStatus.Confirmed) throw new DispatchError($"ride {ride.Id} is {ride.Status}");
            ride.Status = RideStatus.Closed;
            o.Line($"= ride {ride.Id} closed ({req.CloseType})");
            var winner = state.FindDeviceByKey(ride.Winner);
            SendTo(winner, o, Realtime.Commands.NotifyCloseRide, ride.Id, "", new NotifyCloseRideResponseModel { RideIdentifier = ride.Id, CloseType = req.CloseType });
        }
    }

    /// <summary>A ride event the app sent, relayed to the ride's creator: the console (printed) or an operator connection.</summary>
    internal void ToCreator(Ride ride, Outbox o, string method, object payload, string details)
    {
        if (ride.Creator != null && state.Connections.ContainsKey(ride.Creator)) o.Send(new[] { ride.Creator }, method, payload);
        o.Line($"-> {method} {ride.Id} to dispatcher: {details}");
    }

    // ---- messages --------------------------------------------------------------------------

    /// <summary>A message from the dispatcher (or a ride's client) to a driver: stored, then notifyMessageV2.</summary>
    internal void SendMessage(MessageRequestModel req, Outbox o)
    {
        lock (state.Gate)
        {
            var now = DateTime.UtcNow;
            var isRide = string.Equals(req.Context?.ContextType, "ride", StringComparison.OrdinalIgnoreCase);
            var ride = isRide ? Ride(req.Context.ContextIdentifier) : null;
            var d = state.FindDevice(req.Destination) ?? (ride?.Winner != null ? state.FindDeviceByKey(ride.Winner) : null)
                ?? throw new DispatchError(ride != null ? $"ride {ride.Id} has no driver" : $"no device {req.Destination}");
            var fromClient = string.Equals(req.SenderType, "client", StringComparison.OrdinalIgnoreCase);
            var sender = fromClient ? req.SenderName ?? ride?.ClientName ?? "Client" : req.SenderName ?? BackendState.DispatchName;
            var id = !string.IsNullOrWhiteSpace(req.MessageUniqueIdentifier) && !state.Exists(req.MessageUniqueIdentifier) ? req.MessageUniqueIdentifier : state.NewMessageId();
            var text = req.TextContent ?? req.Content ?? "";
            state.Messages.Add(new Message
            {
                Id = id, AppKey = d.AppKey, RideId = ride?.Id, From = fromClient ? Author.Client : Author.Dispatch, Initiator = sender, Text = text, Inserted = now,
                Audio = req.HasAudio ? BackendState.SilentWav() : null,
            });
            var context = new MessageContext { ContextType = ride != null ? "ride" : "dispatch-communication", ContextIdentifier = ride?.Id };
            SendTo(d, o, Realtime.Commands.NotifyMessageV2, id, $": {context.ContextType}{(ride != null ? " " + ride.Id : "")} from {sender}: \"{text}\"{(req.HasAudio ? " + audio" : "")}",
                new MessageRequestModel
                {
                    MessageUniqueIdentifier = id, Timestamp = now.ToLocalTime(), Destination = d.CabLabel, SenderType = fromClient ? "client" : "dispatch",
                    SenderName = sender, Context = context, Content = text, TextContent = text, HasAudio = req.HasAudio,
                });
        }
    }

    /// <summary>The dispatcher has read the given messages of a driver: FirstRead set, then notifyReadReceipts.</summary>
    internal void SendReadReceipts(DispatchMessageReadReceipt req, Outbox o)
    {
        lock (state.Gate)
        {
            var now = DateTime.UtcNow;
            var d = state.FindDevice(req.Recipient) ?? throw new DispatchError($"no device {req.Recipient}");
            var ids = new List<string>();
            foreach (var m in state.Messages.Where(m => m.AppKey == d.AppKey && m.From == Author.Driver && (req.MessageUniqueIdentifiers ?? new()).Contains(m.Id)))
            {
                m.FirstRead ??= now;
                ids.Add(m.Id);
            }
            if (ids.Count == 0) throw new DispatchError($"none of those are messages from {BackendState.Label(d)}");
            SendTo(d, o, Realtime.Commands.NotifyReadReceipt, null, ": " + string.Join(", ", ids),
                new DispatchMessageReadReceipt { MessageUniqueIdentifiers = ids, Timestamp = now, Recipient = d.CabLabel });
        }
    }

    internal void SendAnnouncement(AnnouncementRequestModel req, Outbox o)
    {
        lock (state.Gate)
        {
            string destination = null;
            if (!string.IsNullOrWhiteSpace(req.Destination))
                destination = (state.FindDevice(req.Destination) ?? throw new DispatchError($"no device {req.Destination}")).CabLabel;
            if (string.IsNullOrWhiteSpace(req.Message)) throw new DispatchError("missing TEXT");
            var a = new Announcement
            {
                Id = !string.IsNullOrWhiteSpace(req.Identifier) && !state.Exists(req.Identifier) ? req.Identifier : state.NewAnnouncementId(),
                Destination = destination, Text = req.Message, Inserted = DateTime.UtcNow, AllowsReply = req.AllowsReply,
                Audio = req.HasAudio ? BackendState.SilentWav() : null,
            };
            state.Announcements.Add(a);
            o.SendGroup(Realtime.Groups.Mobile, Realtime.Commands.BroadcastAnnouncement, new AnnouncementRequestModel
            {
                Identifier = a.Id, Destination = a.Destination, Message = a.Text, HasAudio = a.Audio != null, Inserted = a.Inserted.ToLocalTime(), AllowsReply = a.AllowsReply,
            });
            o.Line($"-> {Realtime.Commands.BroadcastAnnouncement} {a.Id} to {Realtime.Groups.Mobile}: for {a.Destination ?? "all"}: \"{a.Text}\"{(a.Audio != null ? " + audio" : "")}");
        }
    }

    internal void RequireEventLogDump(RequireEventLogDumpModel req, Outbox o)
    {
        lock (state.Gate)
        {
            var d = state.FindDevice(req.DriverUserId) ?? throw new DispatchError($"no device {req.DriverUserId}");
            SendTo(d, o, Realtime.Commands.NotifyRequireEventLogDump, null, "", d.AppKey);
        }
    }

    // ---- what drivers send to the dispatcher (REST and hub) ---------------------------------

    /// <summary>A driver's message to the dispatcher (rideId null) or in a ride's chat; returns its id.</summary>
    internal string ReceiveDriverMessage(Device d, string rideId, string text, byte[] audio, Outbox o)
    {
        lock (state.Gate)
        {
            var ride = rideId == null ? null : Ride(rideId);
            var m = new Message
            {
                Id = state.NewMessageId(), AppKey = d.AppKey, RideId = ride?.Id, From = Author.Driver, Initiator = d.CabLabel,
                Text = text ?? "", Inserted = DateTime.UtcNow, Audio = audio,
            };
            state.Messages.Add(m);
            o.Line($"<- message {m.Id}{(ride != null ? " on " + ride.Id : "")} from {BackendState.Label(d)}: \"{m.Text}\"{(audio != null ? $" + audio {audio.Length} bytes" : "")}");
            return m.Id;
        }
    }

    /// <summary>A driver has read messages or announcements sent to it.</summary>
    internal void ReceiveReadReceipts(Device d, IEnumerable<string> ids, Outbox o)
    {
        lock (state.Gate)
        {
            var now = DateTime.UtcNow;
            var known = new List<string>();
            var unknown = new List<string>();
            foreach (var id in ids ?? Enumerable.Empty<string>())
            {
                var m = state.Messages.FirstOrDefault(x => x.Id == id && x.AppKey == d.AppKey && x.From != Author.Driver);
                var a = state.Announcements.FirstOrDefault(x => x.Id == id && state.IsFor(x, d));
                if (m != null) m.FirstRead ??= now;
                if (a != null) a.ReadBy.TryAdd(d.AppKey, now);
                (m != null || a != null ? known : unknown).Add(id);
            }
            o.Line($"<- read receipts from {BackendState.Label(d)}: {List(known)}{(unknown.Count > 0 ? $" (unknown: {string.Join(", ", unknown)})" : "")}");
        }
    }

    // ---- helpers -----------------------------------------------------------------------------

    private Ride Ride(string id) => state.FindRide(id) ?? throw new DispatchError($"no ride {id}");

    private Ride Bidding(string id)
    {
        var ride = Ride(id);
        return ride.Status == RideStatus.Bidding ? ride : throw new DispatchError($"ride {ride.Id} is {ride.Status}");
    }

    /// <summary>The drivers offered a ride, and its winner.</summary>
    private IEnumerable<Device> Offered(Ride ride) =>
        ride.Offered.Append(ride.Winner).Where(k => k != null).Distinct().Select(state.FindDeviceByKey).Where(d => d != null);

    /// <summary>Sends to every connection of a device; returns the line printed.</summary>
    internal string SendTo(Device d, Outbox o, string method, string subject, string details, params object[] args)
    {
        var connections = state.ConnectionsOf(d.AppKey);
        o.Send(connections, method, args);
        var line = $"-> {method}{(subject != null ? " " + subject : "")} to {BackendState.Label(d)}{details}{(connections.Count == 0 ? " (not connected)" : "")}";
        o.Line(line);
        return line;
    }

    private string Describe(Device d, DateTime now)
    {
        var status = !d.Activated ? "pending activation" : d.Deactivated ? $"deactivated ({d.DeactivationReason})" : !d.Updated ? "active, not updated" : "active";
        var station = d.StationId == null ? "-" : state.Stations.FirstOrDefault(s => s.Id == d.StationId)?.Name;
        var penalty = d.Penalty != null && d.Penalty.IsActive(now) ? $"{d.Penalty.Code} until {d.Penalty.End:yyyy-MM-dd HH:mm}Z" : "-";
        return $"{d.AppKey} {d.CabLabel} nano {d.NanoCode}: {status}{(d.Supervisor ? ", supervisor" : "")}; "
            + $"{(state.IsConnected(d) ? "connected" : "not connected")}, {(d.Listening ? "listening" : "not listening")}; "
            + $"position {(d.Latitude == null ? "-" : $"{Num(d.Latitude.Value)}, {Num(d.Longitude.Value)}")}; station {station}; penalty {penalty}";
    }

    private static bool Bool(string s) => s.ToLowerInvariant() switch
    {
        "true" or "yes" or "on" or "1" => true,
        "false" or "no" or "off" or "0" => false,
        _ => throw new DispatchError($"expected true|false or yes|no, not {s}"),
    };

    private static string Num(decimal d) => d.ToString(Inv);
    private static string List(IEnumerable<string> items) { var s = string.Join(", ", items); return s.Length == 0 ? "-" : s; }
}
