/*
 * Wraps one SignalR connection to the server's devices hub, turning hub pushes into .NET events
 * and exposing methods that call hub methods. The constructor only builds the connection.
 * ConnectAsync registers the push handlers, dropping any earlier ones so a reconnect does not
 * duplicate them, and then starts the connection. Every outgoing call first goes through
 * StartIfNeededAsync, which starts a disconnected connection, sends InitializeConnection and
 * raises OnConnectionStateChange. Some senders report and swallow exceptions; SendBidAsync,
 * ChangeBidAsync, AskForConfirmationResending and AcknowledgeConfirmationAsync let them reach the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.AppCenter.Crashes;
using Pilot.Logic.Models;
using Evnolio.Mobile.Communications.Common.Models.Api;
using Evnolio.Mobile.Communications.Common.Services;
using Pilot.Logic;

namespace Pilot.Services
{
    public class SignalRClient
    {
        /// <summary>
        /// Copied into every OrderData built from a "notifyRide" push.
        /// </summary>
        private readonly string _registrationCode;
        /// <summary>
        /// Built once in the constructor and reused across stops and restarts, so registered
        /// handlers and the token provider outlive a single session.
        /// </summary>
        private readonly HubConnection _connection;
        /// <summary>
        /// Subscriptions returned by HubConnection.On, kept so ConnectAsync can dispose them before
        /// registering again.
        /// </summary>
        private readonly List<IDisposable> _handlers = new List<IDisposable>();

        /// <summary>
        /// Each event starts with an empty delegate, so the hub callbacks can raise it without a
        /// null check even when nobody has subscribed.
        /// </summary>
        public event EventHandler OnConnectionStateChange = (a, b) => { };
        public event EventHandler<OrderData> OnDataReceived = (a, b) => { };
        public event EventHandler<RecreateRideResponseModel> OnRecreateRide = (a, b) => { };
        public event EventHandler<NotifyConfirmBidderResponseModel> OnConfirmationData = (a, b) => { };
        public event EventHandler<UpdateRideResponseModel> OnRideTick = (a, b) => { };
        public event EventHandler<NotifyAcknowledgeBidResponseModel> OnBidAcknowledge = (a, b) => { };
        public event EventHandler<StationChangedEventArgs> OnStationChange = (a, b) => { };
        public event EventHandler<AnnouncementRequestModel> OnReceivedAnnouncement = (a, b) => { };
        public event EventHandler<MessageRequestModel> OnReceivedMessage = (a, b) => { };
        public event EventHandler<DispatchMessageReadReceipt> OnReceivedReceipts = (a, b) => { };
        public event EventHandler<PenaltyChangeResponseModel> OnPenaltyChange = (a, b) => { };
        public event EventHandler<IdentifierStatusChangeResponseModel> OnStatusChange = (a, b) => { };
        public event EventHandler<string> OnRequireEventLogDump = (a, b) => { };
        public event EventHandler<NotifyReconnectDetails> OnReconnectDetails = (a, b) => { };

        public SignalRClient(ApplicationState state)
        {
            // Exceptions from building the connection are printed and then rethrown, so a failed
            // construction still reaches the caller.
            var builder = new HubConnectionBuilder();
            try
            {
                _registrationCode = state.RegistrationCode;

                _connection = builder
                    .WithUrl($"{state.ApiUrl}/devices-hub", options =>
                    {
                        // The client calls this provider whenever it needs a token for the hub.
                        options.AccessTokenProvider = async () =>
                        {
                            // Authorization details are fetched only when the shared state holds
                            // none; later connections reuse the cached object and only ask it for
                            // a token.
                            state.AuthorizationDetails ??= await ApplicationStateFactory.GetAuthorizationDetailsAsync(state.RegistrationCode);
                            return await state.AuthorizationDetails.GetAccessTokenLogic();
                        };
                    })
                    .Build();

                // Raised when the connection stops or drops, so listeners can re-read IsConnected.
                _connection.Closed += (exception) =>
                {
                    OnConnectionStateChange(this, EventArgs.Empty);
                    return Task.CompletedTask;
                };
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
                throw;
            }
        }

        /// <summary>
        /// Only the Connected state counts; Connecting and Reconnecting read as false.
        /// </summary>
        public bool IsConnected => _connection.State == HubConnectionState.Connected;
        
        /// <summary>
        /// Resets only six events to empty delegates. OnDataReceived, OnConnectionStateChange,
        /// OnRideTick, OnBidAcknowledge, OnConfirmationData, OnStationChange, OnReceivedReceipts
        /// and OnRequireEventLogDump keep their subscribers.
        /// </summary>
        public void ClearEvents()
        {
            OnStatusChange = (a, b) => { };
            OnReceivedMessage = (a, b) => { };
            OnReconnectDetails = (a, b) => { };
            OnPenaltyChange = (a, b) => { };
            OnRecreateRide = (a, b) => { };
            OnReceivedAnnouncement = (a, b) => { };
        }

        public async Task ConnectAsync()
        {
            // Handlers must be removed before AddHandlers runs; otherwise each ConnectAsync would
            // add another callback and every push would raise its event once more.
            DisposeAndClearExistingHandlers();

            AddHandlers();

            await StartIfNeededAsync();
        }

        private void DisposeAndClearExistingHandlers()
        {
            _handlers.ForEach(h => h.Dispose());
            _handlers.Clear();
        }

        private void AddHandlers()
        {
            // Each On call binds a hub method name sent by the server to one event, so these
            // strings must match the server's names exactly.
            _handlers.Add(_connection.On<CreateRideResponseModel>("notifyRide", (data) =>
            {
                // Timestamp is the local receipt time in UTC, not a value supplied by the server.
                var orderData = new OrderData {
                    RegistrationCode = _registrationCode,
                    Identifier = data.RideIdentifier,
                    Retry = data.Retry,
                    Timestamp = DateTime.UtcNow,
                    InitiatorType = data.InitiatorType,
                    Latitude = data.Latitude,
                    Longitude = data.Longitude,
                    HasExactLocation = data.HasExactLocation,
                    Address = data.Address,
                    ClientName = data.ClientName,
                    Comments = data.Comments,
                    Option = data.Option,
                    InStation = data.InStation,
                    DistanceInfo = data.DistanceInfo
                };
                
                Android.Util.Log.Info("order_propagation", "Order data received (SignalR Client)");
                OnDataReceived(this, orderData);
            }));
            
            _handlers.Add(_connection.On<RecreateRideResponseModel>("notifyRecreateRide", (data) => OnRecreateRide(this, data)));
            _handlers.Add(_connection.On<UpdateRideResponseModel>("tickRide", (data) => OnRideTick(this, data)));
            _handlers.Add(_connection.On<NotifyAcknowledgeBidResponseModel>("notifyAcknowledgeBid", (data) => OnBidAcknowledge(this, data)));
            _handlers.Add(_connection.On<NotifyConfirmBidderResponseModel>("notifyConfirmBidder", (data) =>
            {
                Android.Util.Log.Info("confirm_data", "SignalR");
                
                OnConfirmationData(this, data);
            }));

            // Join and Update pushes carry the key and the device, while Leave carries only the
            // key, so StationedDevice stays unset for Leave.
            _handlers.Add(_connection.On<string, StationedDevice>("notifyDeviceStationChangeJoin", (key, data) =>
            {
                OnStationChange(this, new StationChangedEventArgs {
                    AppKey = key,
                    ChangeType = StationedDeviceChangeType.Join,
                    StationedDevice = data
                });

                Android.Util.Log.Info("station_display", "join " + data.StationName);
            }));

            _handlers.Add(_connection.On<string, StationedDevice>("notifyDeviceStationChangeUpdate", (key, data) =>
            {
                OnStationChange(this, new StationChangedEventArgs {
                    AppKey = key,
                    ChangeType = StationedDeviceChangeType.Update,
                    StationedDevice = data
                });

                Android.Util.Log.Info("station_display", "SignalR update - " + data.StationName);
            }));

            _handlers.Add(_connection.On<string>("notifyDeviceStationChangeLeave", (key) =>
            {
                OnStationChange(this, new StationChangedEventArgs {
                    AppKey = key,
                    ChangeType = StationedDeviceChangeType.Leave
                });

                Android.Util.Log.Info("station_display", "SignalR leave");
            }));

            // These pushes are forwarded unchanged to their events.
            _handlers.Add(_connection.On<AnnouncementRequestModel>("broadcastAnnouncement", (data) => OnReceivedAnnouncement(this, data)));
            _handlers.Add(_connection.On<MessageRequestModel>("notifyMessageV2", (data) => OnReceivedMessage(this, data)));
            _handlers.Add(_connection.On<DispatchMessageReadReceipt>("notifyReadReceipts", (data) => OnReceivedReceipts(this, data)));
            _handlers.Add(_connection.On<PenaltyChangeResponseModel>("notifyPenaltyChange", (data) => OnPenaltyChange(this, data)));
            _handlers.Add(_connection.On<IdentifierStatusChangeResponseModel>("notifyIdentifierStatusChange", (data) => OnStatusChange(this, data)));
            _handlers.Add(_connection.On<string>("notifyRequireEventLogDump", (data) => OnRequireEventLogDump(this, data)));
            _handlers.Add(_connection.On<NotifyReconnectDetails>("notifyReconnectDetails", (data) => OnReconnectDetails(this, data)));
        }

        public async Task DisconnectAsync()
        {
            try
            {
                // Stop failures are reported to App Center and swallowed, so disconnecting never
                // throws to the caller.
                await _connection.StopAsync();
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
            }
        }

        /// <summary>
        /// Exceptions here propagate to the caller, unlike the position and message senders.
        /// </summary>
        public async Task SendBidAsync(
            string identifier,
            string appKey,
            short minutes,
            double latitude,
            double longitude,
            decimal? distance)
        {
            // A failed start is not thrown by StartIfNeededAsync, so the invoke that follows runs
            // against a connection that is not connected and its failure is what reaches the
            // caller.
            await StartIfNeededAsync();

            // The double-to-decimal casts throw OverflowException for NaN, infinity or
            // out-of-range values; ordinary coordinates fit.
            await _connection.InvokeAsync("SendBid", new SendBidRequestModel {
                RideIdentifier = identifier,
                DriverUserId = appKey,
                Minutes = minutes,
                Latitude = (decimal)latitude,
                Longitude = (decimal)longitude,
                Distance = distance
            });
        }

        public async Task AskForConfirmationResending()
        {
            await StartIfNeededAsync();

            await _connection.InvokeAsync("AskForConfirmationResending");
        }

        public async Task ChangeBidAsync(string identifier, short minutes)
        {
            await StartIfNeededAsync();

            await _connection.InvokeAsync("ChangeBid", new ChangeBidRequestModel {
                RideIdentifier = identifier,
                Minutes = minutes
            });
        }

        /// <summary>
        /// Failures are reported to App Center and swallowed, so a lost status update is not
        /// visible to the caller.
        /// </summary>
        public async Task UpdateListeningStatusAsync(string appKey, bool isListeningForBidRequests)
        {
            try
            {
                await StartIfNeededAsync();

                await _connection.InvokeAsync("UpdateListeningStatus", new UpdateListeningStatusRequestModel {
                    DriverUserId = appKey,
                    IsListeningForBids = isListeningForBidRequests
                });
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
            }
        }

        public async Task UpdatePositionAsync(string appKey, double latitude, double longitude, bool isMocked, float gpsAccuracy, float speed, bool hasSpeed, bool isListeningForBidRequests)
        {
            try
            {

                await StartIfNeededAsync();

                // Rechecks the state because StartIfNeededAsync swallows start failures and does
                // not wait while the connection is Connecting or Reconnecting; in those cases the
                // position update is silently skipped.
                if (_connection.State == HubConnectionState.Connected)
                {
                    // Speed and accuracy are converted from float to decimal for the request
                    // model.
                    await _connection.InvokeAsync("UpdateCurrentLocation", new UpdatePositionRequestModel {
                        DriverUserId = appKey,
                        Latitude = (decimal)latitude,
                        Longitude = (decimal)longitude,
                        GpsAccuracy = (decimal)gpsAccuracy,
                        IsListeningForBids = isListeningForBidRequests,
                        HasSpeed = hasSpeed,
                        Speed = (decimal)speed,
                        IsFromMockProvider = isMocked
                    });
                }
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
            }
        }

        /// <summary>
        /// Failures are reported and swallowed; the caller gets no sign the arrival notification
        /// was lost.
        /// </summary>
        public async Task NotifyArrivalAsync(string identifier)
        {
            try
            {
                await StartIfNeededAsync();

                await _connection.InvokeAsync("SendArrivalNotification", new ArrivalNotificationRequestModel {
                    RideIdentifier = identifier
                });
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
            }
        }

        /// <summary>
        /// The message model is sent as given, with no changes.
        /// </summary>
        public async Task SendMessageAsync(MessageRequestModel message)
        {
            try
            {
                await StartIfNeededAsync();

                await _connection.InvokeAsync("SendMessage", message);
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
            }
        }

        /// <summary>
        /// Same report-and-swallow handling as SendMessageAsync.
        /// </summary>
        public async Task SendReadReceiptAsync(DispatchMessageReadReceipt receipt)
        {
            try
            {
                await StartIfNeededAsync();

                await _connection.InvokeAsync("SendMessageReadReceipts", receipt);
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
            }
        }

        /// <summary>
        /// Exceptions propagate, as in SendBidAsync; only the ride identifier goes into the
        /// request.
        /// </summary>
        public async Task AcknowledgeConfirmationAsync(string identifier, string appKey)
        {
            await StartIfNeededAsync();

            await _connection.InvokeAsync("AcknowledgeConfirmation", new AcknowledgeConfirmationRequestModel {
                RideIdentifier = identifier
            });
        }

        /// <summary>
        /// Acts only when the state is Disconnected. If a start is already in progress it returns
        /// at once without waiting, so callers cannot assume the connection is up afterwards.
        /// </summary>
        public async Task StartIfNeededAsync()
        {
            try
            {
                if (_connection.State == HubConnectionState.Disconnected)
                {
                    await _connection.StartAsync();
                    // InitializeConnection is sent after every fresh start to declare this client
                    // a Driver; a reconnect through this path repeats it.
                    await _connection.InvokeAsync("InitializeConnection", new InitializeConnectionRequestModel {
                        Type = AgentType.Driver
                    });

                    // Raised after a successful start, so listeners see the change without polling
                    // IsConnected.
                    OnConnectionStateChange(this, EventArgs.Empty);
                }
            }
            catch (HttpRequestException)
            {
                // Network-level HTTP failures, such as an unreachable server, only raise the state
                // change and are not reported to App Center.
                OnConnectionStateChange(this, EventArgs.Empty);
            }
            catch (Exception exception)
            {
                // Any other failure, including an error from InitializeConnection after a
                // successful start, is reported and swallowed; the state change lets listeners
                // re-read IsConnected.
                Crashes.TrackError(exception);
                OnConnectionStateChange(this, EventArgs.Empty);
            }
        }
    }
}
