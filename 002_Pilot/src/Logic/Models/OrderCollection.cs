/*
 * Holds the ride orders currently on offer, times their bidding and display windows, and reports
 * changes to the screen. AddOrder stamps each order with a countdown and two deadlines derived
 * from its Timestamp, then starts a 500 ms timer whose ticks, posted to the main thread, zero
 * expired countdowns, prune or remove orders, and stop once an order is confirmed. Server updates
 * arrive through TickRide, AcknowledgeOrder, ConfirmOrder and RemoveOrder, while SubscribeOrder
 * and ChangeBid record a bid and raise OnBid or OnChangeBid for a listener to send. Each change is
 * signalled by raising PropertyChanged with an OrdersNotificationType value as the property name.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using Evnolio.Mobile.Communications.Common.Models.Api;
using Android.Util;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using System.Net.Http;
using System.Threading;
using System.Timers;
using Xamarin.Essentials;

namespace Pilot.Logic.Models
{
    public sealed class OrderCollection: INotifyPropertyChanged
    {
        /// <summary>
        /// _orders is created on the first read of Orders; CheckOrdersForClosing reads the field
        /// directly, relying on AddOrder having gone through Orders before it starts the timer.
        /// </summary>
        public List<OrderData> Orders => _orders ?? (_orders = new List<OrderData>());
		/// <summary>
		/// Events start with empty handlers, and ClearEvents restores them, so PropertyChanged is
		/// raised below without a null check.
		/// </summary>
		public event Action<int> OnOrderAdd = _ => { };
        public event Action<BidEventArgs> OnBid = _ => { };
        public event Action<BidEventArgs> OnChangeBid = _ => { };
        public event PropertyChangedEventHandler PropertyChanged = (_, _) => { };

        /// <summary>
        /// Elapsed runs on a thread-pool thread; its work is posted to the UI thread, where the
        /// screen changes the list too.
        /// </summary>
        private readonly System.Timers.Timer _timer = new();
		/// <summary>
		/// Counts timer ticks while an order is subscribed, cycling 0 to 6, and SubscribeOrder
		/// resets it. The prune at 5 therefore runs on the sixth tick after a bid (about 3 s) and
		/// then every seventh tick (3.5 s).
		/// </summary>
		private short _reQueryCounter;
        private List<OrderData> _orders;
        private readonly ApplicationState _state;

        public OrderCollection(ApplicationState state)
        {
            this._timer.AutoReset = true;
            this._timer.Interval = 500;
            this._timer.Elapsed += this.TimerOnElapsed;
            _state = state;
        }

        /// <summary>
        /// Once any order is confirmed the timer stops, ConfirmedOrder is raised and closing checks
        /// are skipped. The next AddOrder restarts the timer because Enabled is then false.
        /// </summary>
        private void TimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if(this.IsConfirmed)
                {
                    this._timer.Stop();

                    this.PropertyChanged(this, new PropertyChangedEventArgs(OrdersNotificationType.ConfirmedOrder));
                    return;
                }

                this.CheckOrdersForClosing();
            });
        }

        private void CheckOrdersForClosing()
		{
			if (this._orders.Count == 0) return;

            var now = DateTime.UtcNow;

			if (this.Subscribed)
			{
				if (this._reQueryCounter == 5 && this._orders.Count > 1)
				{
					// Remove non-subscibed orders when Subscribed order is from a later broadcast 
					var subscribedOrder = this._orders.FirstOrDefault(o => o.Subscribed);
					// With no subscribed order in the list subscribedSeconds is 0, removing every unsubscribed
					// order with fewer than 3 seconds left.
					var subscribedSeconds = subscribedOrder?.CurrentSeconds ?? 0;

					// Example: if the subscribed order has 4 seconds left, every unsubscribed
					// order with fewer than 7 seconds left is dropped, keeping only those that
					// outlast it by at least 3 seconds.
					this._orders.RemoveAll(o => !o.Subscribed && o.CurrentSeconds < subscribedSeconds + 3);

					this.PropertyChanged(this, new PropertyChangedEventArgs(OrdersNotificationType.DismissOrders));
				}

				if (this._reQueryCounter > 5) this._reQueryCounter = 0;
				else this._reQueryCounter++;
			}

            // True on the ticks that fall while any order's ScreenTimeLimit passed 20 to 21
            // seconds ago. Unsubscribed orders are removed as soon as that limit passes, so in
            // practice only orders with Subscribed set are still listed then.
            if (this.IsSubscribedThatCanBeDismissed)
                this.PropertyChanged(this, new PropertyChangedEventArgs(OrdersNotificationType.SubscribedOrderThatCanBeDismissed));

			// Orders whose bidding window closed but which are still on screen get their countdown
			// zeroed. The CurrentSeconds > 0 test counts each order once, so OrderExpiration fires
			// on the tick where it closes, not on every later tick.
			var ordersPastBidding = this.Orders.Where(o => o.CurrentSeconds > 0 && o.ParticipatingLimit < now && o.ScreenTimeLimit > now).ToList();
            if (ordersPastBidding.Count > 0)
            {
                ordersPastBidding.ForEach(d => d.CurrentSeconds = 0);
                this.PropertyChanged(this, new PropertyChangedEventArgs(OrdersNotificationType.OrderExpiration));
            }

            // Orders with Subscribed set are never removed here, whatever their age; only
            // ClearOrders or a replacing AddOrder takes them out.
            var expiredOrders = this.Orders.Where(o => !o.Subscribed && o.ScreenTimeLimit < now).ToList();
            if (expiredOrders.Count > 0)
            {
                foreach (var expiredOrder in expiredOrders)
                {
                    this._orders.Remove(expiredOrder);
                    Analytics.TrackEvent("RemoveOrder",
                                new Dictionary<string, string> {
		                        { "UserId", _state.RegistrationCode },
		                        { "RideIdentifier", expiredOrder.Identifier },
		                        { "MethodName", "CheckOrdersForClosing" },
		                        { "Details", "foreach (var orderToRemove in toRemove)" }
                                });
		        }

                this.PropertyChanged(this, new PropertyChangedEventArgs(OrdersNotificationType.DismissOrders));
            }

        }

		/// <summary>
		/// Returns the bidding window in seconds: "dispatch-operator" picks 9 in a station or 12
		/// outside, and any other value, null included, picks 16.
		/// </summary>
		public static short GetRequiredDuration(string initiatorType, bool inStation)
		{
			return initiatorType switch
			{
                "dispatch-operator" => inStation
                    ? OrderDisplayTimes.DispatchOperatorBroadcastStation
                    : OrderDisplayTimes.DispatchOperatorBroadcastNoStation,
                _ => OrderDisplayTimes.ClientBroadcast
			};
		}

		/// <summary>
		/// Same choice for the on-screen window, 15 or 17 for dispatch-operator and 21 otherwise,
		/// so an order stays listed 5 to 6 seconds after bidding closes.
		/// </summary>
		private static short GetScreenTimeDuration(string initiatorType, bool inStation)
		{
			return initiatorType switch
			{
				"dispatch-operator" => inStation
                    ? OrderDisplayTimes.DispatchOperatorScreenTimeStation
					: OrderDisplayTimes.DispatchOperatorScreenTimeNoStation,
				_ => OrderDisplayTimes.ClientScreenTime
			};
		}


        public bool IsConfirmed => this.Orders.Any(o => o.IsConfirmed);
        public bool IsSubscribedThatCanBeDismissed => this.Orders.Any(o => DateTime.UtcNow > o.ScreenTimeLimit.AddSeconds(20) && DateTime.UtcNow < o.ScreenTimeLimit.AddSeconds(21));

        /// <summary>
        /// SubscribedOrder is set by SubscribeOrder and ChangeBid and cleared by RemoveOrder; its
        /// public setter lets callers change it directly too.
        /// </summary>
        public bool Subscribed => this.SubscribedOrder != null;

        public OrderData SubscribedOrder { get; set; }

        /// <summary>
        /// An order whose Identifier is already listed replaces the old entry: the old object is
        /// removed, the new one is appended at the end, and OrderExpiration is raised instead of
        /// OnOrderAdd. Deadlines are compared with DateTime.UtcNow, so Timestamp must be UTC; a
        /// client order stamped 12:00:00 can be bid on until 12:00:16 and is shown until 12:00:21.
        /// </summary>
        public void AddOrder(OrderData order, string userId)
        {
            var replacedExisting = false;
            var existingOrder = this.Orders.FirstOrDefault(o => o.Identifier == order.Identifier);
            if(existingOrder != null)
            {
                replacedExisting = true;
                this.Orders.Remove(existingOrder);
                Analytics.TrackEvent("RemoveOrder",
					new Dictionary<string, string> {
                        { "UserId", userId },
						{ "RideIdentifier", order.Identifier },
						{ "MethodName", "AddOrder" },
						{ "Details", "Orders.Remove(existingOrder);" }
					});
			}

		
            if (!this._timer.Enabled) this._timer.Start();

			order.IsExpanded = false;
            order.CurrentSeconds = GetRequiredDuration(order.InitiatorType, order.InStation);
            order.FormattedComments = OptionTranslations.ProcessComments(order.Comments, order.Option);

			order.ParticipatingLimit = order.Timestamp.Add(TimeSpan.FromSeconds(GetRequiredDuration(order.InitiatorType, order.InStation)));
            order.ScreenTimeLimit = order.Timestamp.Add(TimeSpan.FromSeconds(GetScreenTimeDuration(order.InitiatorType, order.InStation)));

			this.Orders.Add(order);

            if (replacedExisting)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(OrdersNotificationType.OrderExpiration));
                return;
            }

            // Only genuinely new orders raise OnOrderAdd, with the index of the added order.
            OnOrderAdd?.Invoke(this.Orders.Count - 1);
        }

        /// <summary>
        /// Ticks for unknown orders, or arriving after ParticipatingLimit, are ignored, so a late
        /// server tick cannot restart a countdown the timer already zeroed. A zero SecondsLeft
        /// always raises OrderExpiration; other ticks raise OrderTick only for expanded orders,
        /// though seconds and participants are stored either way.
        /// </summary>
        public void TickRide(UpdateRideResponseModel updateRide)
        {
            var order = this.Orders.FirstOrDefault(o => o.Identifier == updateRide.RideIdentifier);

            if (order == null) return;

			Log.Info("order_propagation", $"TickRide:{order.Timestamp.ToLocalTime()} - {order.ParticipatingLimit.ToLocalTime()} - {DateTime.UtcNow.ToLocalTime()}" );

			if (order.ParticipatingLimit < DateTime.UtcNow) return;

			order.CurrentSeconds = updateRide.SecondsLeft;
			order.Participants = updateRide.Participants;

            if (updateRide.SecondsLeft == 0)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(OrdersNotificationType.OrderExpiration));

                return;
            }

            if (order.IsExpanded) this.PropertyChanged(this, new PropertyChangedEventArgs(OrdersNotificationType.OrderTick));
        }

        /// <summary>
        /// Unknown identifiers are ignored; otherwise the server's resolution and message are
        /// stored and OrderAck is raised.
        /// </summary>
        public void AcknowledgeOrder(NotifyAcknowledgeBidResponseModel ack)
        {
            var order = this.Orders.FirstOrDefault(o => o.Identifier == ack.RideIdentifier);

            if (order == null) return;

            order.AckReceived = true;
            order.AckResolution = ack.Resolution;
            order.AckMessage = ack.Message;

            this.PropertyChanged(this, new PropertyChangedEventArgs(OrdersNotificationType.OrderAck));
        }

        /// <summary>
        /// Bid minutes come from the first tier whose limit, 60 times its value, is at least
        /// order.Duration, falling back to BidTimeForth; with BidTimePrimary 5 and Duration 250,
        /// 250 ≤ 300 gives 5. Resetting _reQueryCounter restarts the pruning cycle in
        /// CheckOrdersForClosing.
        /// </summary>
        public void SubscribeOrder(string identifier, string trigger)
        {
            var order = this.Orders.FirstOrDefault(o => o.Identifier == identifier);

            if (order == null) return;

            short minutes = order.Duration <= 60 * _state.BidTimePrimary
                ? _state.BidTimePrimary
                : order.Duration <= 60 * _state.BidTimeSecondary
                    ? _state.BidTimeSecondary
                    : order.Duration <= 60 * _state.BidTimeThird
                    ? _state.BidTimeThird
                    : _state.BidTimeForth;

            this._reQueryCounter = 0;
            order.Subscribed = true;
            order.SpecifiedMinutes = minutes;

            this.SubscribedOrder = order;

            OnBid?.Invoke(new BidEventArgs
            {
                Identifier = identifier,
                Minutes = minutes,
                Distance = order.Distance,
                Trigger = trigger
            });

        }

        /// <summary>
        /// Unlike SubscribeOrder it leaves order.Subscribed and _reQueryCounter as they are and
        /// sends no Trigger.
        /// </summary>
        public void ChangeBid(string identifier, short minutes)
        {
            var order = this.Orders.FirstOrDefault(o => o.Identifier == identifier);

            if (order == null) return;
			order.SpecifiedMinutes = minutes;

            this.SubscribedOrder = order;

            OnChangeBid?.Invoke(new BidEventArgs
            {
                Identifier = identifier,
                Minutes = minutes,
                Distance = order.Distance,
            });
        }

        /// <summary>
        /// Only the current SubscribedOrder can be confirmed, and no event is raised here: the next
        /// timer tick sees IsConfirmed, stops the timer and raises ConfirmedOrder.
        /// </summary>
        public void ConfirmOrder(string rideId)
        {
            if (!this.Subscribed || this.SubscribedOrder.Identifier != rideId)
                return;

            SubscribedOrder.IsConfirmed = true;
		}

        /// <summary>
        /// The order stays in Orders; it is only marked cancelled or sold, SubscribedOrder is
        /// cleared if it matches, and CancelledOrder or ConfirmedOrder is raised. Nothing happens
        /// for an unknown identifier.
        /// </summary>
        public void RemoveOrder(string identifier, bool isCancelled, string message)
        {
            var order = this.Orders.FirstOrDefault(o => o.Identifier == identifier);

            if (order != null)
            {
                order.ConfirmationMessage = message;
                order.IsConfirmed = false;
				order.IsCancelled = isCancelled;

                order.IsSold = !isCancelled;

                if (this.Subscribed && this.SubscribedOrder.Identifier == identifier)
                {
                    this.SubscribedOrder = null;
					Analytics.TrackEvent("ClearSubscribedOrder",
                                    new Dictionary<string, string> {
                            { "UserId", _state.RegistrationCode },
                            { "RideIdentifier", identifier },
                            { "MethodName", "RemoveOrder" }
                                    });
				}

                this.PropertyChanged(this, new PropertyChangedEventArgs(
                    isCancelled 
                        ? OrdersNotificationType.CancelledOrder 
                        : OrdersNotificationType.ConfirmedOrder));
            }
        }

        public int Count => this.Orders.Count;

		/// <summary>
		/// Leaves SubscribedOrder and the timer as they are; the identifier is only passed to
		/// analytics.
		/// </summary>
		public void ClearOrders(string confirmedOrderIdentifier)
        {
            this.Orders.Clear();

            Analytics.TrackEvent("RemoveOrder",
                                 new Dictionary<string, string> {
                                     { "UserId", _state.RegistrationCode },
                                     { "RideIdentifier", confirmedOrderIdentifier },
                                     { "MethodName", "ClearOrders"}
                                 });
		}

		/// <summary>
		/// Drops every subscriber but keeps empty handlers, so later raises still need no null
		/// check.
		/// </summary>
		public void ClearEvents()
		{
			this.PropertyChanged = delegate { };
			OnOrderAdd = delegate { };
			OnBid = delegate { };
			OnChangeBid = delegate { };
		}
	}
}
