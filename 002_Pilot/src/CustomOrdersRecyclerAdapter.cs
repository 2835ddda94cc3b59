/*
 * Binds an OrderCollection to a RecyclerView of order cards that the user can expand, bid on,
 * rebid with preset minutes, or dismiss. Collection events drive the refreshes: insertions go
 * straight to NotifyItemInserted, while property-change notifications run on the UI thread and
 * mostly redraw the whole list. Each ViewHolder routes its clicks to the adapter's Click, Dismiss,
 * Bid and ChangeBid through the Identifier that OnBindViewHolder stores on it. OnBindViewHolder
 * derives every visual state from the order, the collection's subscription state and the
 * ApplicationState settings.
 */
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Pilot.Logic;
using Pilot.Logic.Models;
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Essentials;

namespace Pilot
{
    public class CustomOrdersRecyclerAdapter : RecyclerView.Adapter
    {
        private readonly OrderCollection _dataSet;
        private readonly Android.App.Activity _activity;

        public CustomOrdersRecyclerAdapter(OrderCollection dataSet, ApplicationState state, MainActivity activity)
        {
            _dataSet = dataSet;
            // The collection's add event is forwarded directly to NotifyItemInserted, so only the
            // inserted row is bound rather than the whole list.
            _dataSet.OnOrderAdd += base.NotifyItemInserted;
            _dataSet.PropertyChanged += DataSetOnPropertyChanged;
            State = state;
            _activity = activity;
        }

        private void DataSetOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Notifications are applied on the UI thread, where RecyclerView updates must run. If
            // the activity is null, no refresh happens at all.
            _activity?.RunOnUiThread(() =>
            {
                switch (e.PropertyName)
                {
                    // On a tick only the first expanded row is rebound. Collapsed rows keep their
                    // last drawn state until a wider refresh.
                    case OrdersNotificationType.OrderTick:

                        NotifyItemChanged(_dataSet.Orders.FindIndex(o => o.IsExpanded));
                        break;
                    case OrdersNotificationType.OrderExpiration:
                        NotifyDataSetChanged();
                        break;
                    case OrdersNotificationType.ConfirmedOrder:
                        NotifyDataSetChanged();
                        break;
                    case OrdersNotificationType.CancelledOrder:
                        NotifyDataSetChanged();
                        break;
                    case OrdersNotificationType.DismissOrders:
                        // Flipping this flag swaps which spacer takes the free space on odd and
                        // even rows in OnBindViewHolder, mirroring the layout before every row is
                        // redrawn.
                        State.OrderStartOnLeft = !State.OrderStartOnLeft;
                        NotifyDataSetChanged();
                        break;
                    case OrdersNotificationType.OrderAck:
                        NotifyDataSetChanged();
                        break;
                    case OrdersNotificationType.SubscribedOrderThatCanBeDismissed:
                        NotifyDataSetChanged();
                        break;
                }
            });
        }

        public event EventHandler<string> OnItemClick;
        public event EventHandler<string> OnDismiss;

        private ApplicationState State { get; }

        /// <summary>
        /// Marks the order with the matching Identifier as expanded and collapses every other order
        /// in a single pass. An unknown identifier collapses all rows and skips the final
        /// single-row update. After the full refresh and the event, the first expanded row is
        /// notified again.
        /// </summary>
        private void Click(string identifier)
        {
            OrderData clickedOrderData = null;
            foreach (OrderData dataSetOrder in _dataSet.Orders)
            {
                dataSetOrder.IsExpanded = dataSetOrder.Identifier == identifier;
                if (dataSetOrder.Identifier == identifier)
                    clickedOrderData = dataSetOrder;
            }

            NotifyDataSetChanged();
            OnItemClick?.Invoke(this, identifier);
            if (clickedOrderData != null)
                NotifyItemChanged(_dataSet.Orders.FindIndex(o => o.IsExpanded));
        }

        private void Dismiss(string identifier)
        {
            // Returns quietly when the identifier is no longer in the list, such as on a second
            // dismiss of the same row.
            var index = _dataSet.Orders.FindIndex(i => i.Identifier == identifier);
            if (index < 0)
                return;
            var subscribed = _dataSet.Orders[index].Subscribed;
            // This is counted before the removal, so SubscribedOrder is cleared only when the
            // removed order was the last subscribed one. With two subscribed orders, dismissing
            // one leaves SubscribedOrder set.
            var numberOfSubscribedOrders = _dataSet.Orders.Where(o => o.Subscribed).Count();
            _dataSet.Orders.RemoveAt(index);
            if (subscribed && numberOfSubscribedOrders == 1)
                _dataSet.SubscribedOrder = null;
            // Tracked on every successful removal, whether or not the order was subscribed.
            Analytics.TrackEvent("ClearSubscribedOrder", new Dictionary<string, string>
               {
                   { "UserId", State.RegistrationCode},
                   { "RideIdentifier",identifier },
                   { "MethodName", nameof(Dismiss) }
               });

            // Removing a subscribed order changes the button state of every row, so the whole list
            // is redrawn. Otherwise the row is removed and the rows after it, whose layout
            // depends on their position, are bound again.
            if (subscribed)
                NotifyDataSetChanged();
            else
            {
                NotifyItemRemoved(index);
                // Range example: with five orders, dismissing index 1 leaves four, so positions 1
                // to 3 are bound again.
                NotifyItemRangeChanged(index, _dataSet.Orders.Count - index);
            }
            OnDismiss?.Invoke(this, identifier);
        }

        private void Bid(string identifier)
        {
            // The network check comes before the collection is touched, so no subscription is
            // attempted offline.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                Toast.MakeText(_activity, "Nu se poate participa la comandă - lipsă INTERNET!", ToastLength.Short).Show();
                return;
            }

            // Only one order can be subscribed at a time; while one is, further bids only show the
            // message.
            if (!_dataSet.Subscribed)
            {
                _dataSet.SubscribeOrder(identifier, nameof(CustomOrdersRecyclerAdapter));
                // A full redraw is needed because subscribing changes the primary button text, its
                // enabled state and the progress bar on every row.
                NotifyDataSetChanged();
            }
            else
            {
                Toast.MakeText(_activity, "Ați participat deja la o comandă, nu puteți participa la alta până nu primiți un răspuns", ToastLength.Short)?.Show();
            }
        }

        /// <summary>
        /// Receives the preset minutes of whichever rebid button was clicked. The full redraw that
        /// follows is needed because button tints and enabled states depend on those minutes.
        /// </summary>
        private void ChangeBid(string identifier, short minutes)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                Toast.MakeText(_activity, "Nu se pot schimba minutele estimate - lipsă INTERNET!", ToastLength.Short).Show();
                return;
            }
            _dataSet.ChangeBid(identifier, minutes);
            NotifyDataSetChanged();
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup viewGroup, int viewType)
        {
            // getItemViewType is not overridden, so the view type is 0 and this always reads the
            // first order. The item is passed to the holder but is not
            // kept there.
            var item = _dataSet.Orders[viewType];
            var v = LayoutInflater.From(viewGroup.Context)
                ?.Inflate(Resource.Layout.order_recyclerview_item, viewGroup, false);
            // The holder gets the adapter's private methods as callbacks, which is the only way
            // row buttons reach the collection.
            return new ViewHolder(v, State, item, Click, Dismiss, Bid, ChangeBid);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            // These guards skip binding for a holder of another type and for any position outside
            // Orders. ItemCount comes from the collection's Count, not from Orders.Count.
            if (!(viewHolder is ViewHolder h)) return;

            if (_dataSet.Orders.Count == 0) return;
            if (position < 0) return;
            if (position > _dataSet.Orders.Count - 1) return;   
            
            var data = _dataSet.Orders[position];
            if (data == null)
                return;

            h.Identifier = data.Identifier;
            h.ClientAddress.SetText(data.Address, TextView.BufferType.Normal);
            h.ClientName.SetText(data.ClientName, TextView.BufferType.Normal);
            h.ClientDistance.SetText(data.FormattedDistance, TextView.BufferType.Normal);
            h.Comments.SetText(data.FormattedComments, TextView.BufferType.Normal);
            h.SecondaryBidButton.SetText($"{State.BidTimeSecondary} min", TextView.BufferType.Normal);
            h.SecondsLeft.SetText($"{data.CurrentSeconds} s", TextView.BufferType.Normal);
            h.Participants.SetText($"{data.Participants} t", TextView.BufferType.Normal);
            // A confirmation message takes precedence over the ack message.
            h.Status.SetText(data.ConfirmationMessage ?? data.AckMessage, TextView.BufferType.Normal);
            h.OrderType.SetText(data.InStation ? "ST" : "LB", TextView.BufferType.Normal);

            var textSize = State.TextSize;

            if (data.IsExpanded)
            {
                // Expanded rows grow the text by 8, so a TextSize of 14 becomes 22. They also wrap
                // the full address and hide the progress bar.
                textSize = (short)(State.TextSize + 8);
                h.ClientAddress.SetSingleLine(false);
                h.ProgressBar.Visibility = ViewStates.Gone;
            }
            else
            {
                // Collapsed rows show the progress bar only while no order is subscribed and
                // seconds remain; the address is clipped to two lines.
                h.ProgressBar.Visibility = _dataSet.Subscribed ? ViewStates.Gone : (data.CurrentSeconds == 0 ? ViewStates.Gone : ViewStates.Visible);
                h.ClientAddress.SetLines(2);
            }

            h.ClientName.TextSize = textSize;
            h.ClientDistance.TextSize = textSize;
            h.ClientAddress.TextSize = textSize;
            h.PrimaryBidButton.TextSize = textSize;
            h.PrimaryBidAdButton.TextSize = textSize;
            h.SecondaryBidButton.TextSize = textSize;
            h.ThirdBidButton.TextSize = textSize;
            h.ForthBidButton.TextSize = textSize;
            h.DismissButton.TextSize = textSize;
            h.Comments.TextSize = textSize;
            h.SecondsLeft.TextSize = textSize;

            // Together with the line count above, collapsed addresses end in an ellipsis, while
            // expanded ones show in full.
            h.ClientAddress.Ellipsize = data.IsExpanded ? null : TextUtils.TruncateAt.End;
            h.Comments.Visibility = string.IsNullOrWhiteSpace(data.FormattedComments) ? ViewStates.Gone : ViewStates.Visible;
            // The rebid buttons row is shown only on the subscribed order.
            h.AdditionalCommandsLayout.Visibility = data.Subscribed ? ViewStates.Visible : ViewStates.Gone;
            h.SecondsLeft.Visibility = data.IsExpanded ? ViewStates.Visible : ViewStates.Gone;
            h.Participants.Visibility = data.IsExpanded ? ViewStates.Visible : ViewStates.Gone;
            h.DismissButton.Visibility = data.IsExpanded ? ViewStates.Visible : ViewStates.Gone;

            h.PrimaryBidButton.Visibility = data.IsPrimaryBidButtonVisible ? ViewStates.Visible : ViewStates.Gone;
            h.PrimaryBidAdButton.Visibility = data.IsAdditionalBidButtonVisible ? ViewStates.Visible : ViewStates.Gone;
            h.SecondaryBidButton.Visibility = data.IsAdditionalBidButtonVisible ? ViewStates.Visible : ViewStates.Gone;
            h.ThirdBidButton.Visibility = data.IsAdditionalBidButtonVisible ? ViewStates.Visible : ViewStates.Gone;
            h.ForthBidButton.Visibility = data.IsAdditionalBidButtonVisible ? ViewStates.Visible : ViewStates.Gone;

            var greenColor = Color.ParseColor("#03DB5A");
            var orangeColor = Color.ParseColor("#FFC107");
            var disabledColor = new Color(214, 215, 215);
            // A rebid button turns green when the subscribed order's minutes match that button's
            // preset, and orange otherwise. For example, with BidTimeSecondary at 10 and
            // SpecifiedMinutes at 10, only the second button is green. SubscribedOrder is read
            // only when Subscribed is true.
            h.PrimaryBidAdButton.Background.SetTint((_dataSet.Subscribed && _dataSet.SubscribedOrder.SpecifiedMinutes == State.BidTimePrimary) ? greenColor : orangeColor);
            h.SecondaryBidButton.Background.SetTint((_dataSet.Subscribed && _dataSet.SubscribedOrder.SpecifiedMinutes == State.BidTimeSecondary) ? greenColor : orangeColor);
            h.ThirdBidButton.Background.SetTint((_dataSet.Subscribed && _dataSet.SubscribedOrder.SpecifiedMinutes == State.BidTimeThird) ? greenColor : orangeColor);
            h.ForthBidButton.Background.SetTint((_dataSet.Subscribed && _dataSet.SubscribedOrder.SpecifiedMinutes == State.BidTimeForth) ? greenColor : orangeColor);

            // The primary bid needs no active subscription and time left. Each rebid button needs
            // time left and is disabled for the minutes already chosen.
            h.PrimaryBidButton.Enabled = !_dataSet.Subscribed && data.CurrentSeconds > 0;
            h.PrimaryBidAdButton.Enabled = data.CurrentSeconds > 0 && data.SpecifiedMinutes != State.BidTimePrimary;
            h.SecondaryBidButton.Enabled = data.CurrentSeconds > 0 && data.SpecifiedMinutes != State.BidTimeSecondary;
            h.ThirdBidButton.Enabled = data.CurrentSeconds > 0 && data.SpecifiedMinutes != State.BidTimeThird;
            h.ForthBidButton.Enabled = data.CurrentSeconds > 0 && data.SpecifiedMinutes != State.BidTimeForth;
            // Dismiss is blocked only for a pending subscription. It is allowed when the order is
            // not subscribed, once a confirmation arrives, after a negative ack, or 20 seconds
            // past ScreenTimeLimit.
            h.DismissButton.Enabled = !data.Subscribed || !string.IsNullOrWhiteSpace(data.ConfirmationMessage) ||
                                      (data.AckReceived && !data.AckResolution) ||
                                      DateTime.UtcNow > data.ScreenTimeLimit.AddSeconds(20);
            h.SecondsLeft.SetTextColor(data.CurrentSeconds < 5 ? Color.Red : Color.Black);
            // Status appears only when there is a confirmation or a negative ack, the same cases
            // that pick its text above.
            h.Status.Visibility = string.IsNullOrWhiteSpace(data.ConfirmationMessage) &&
                (data.AckReceived == false || data.AckResolution == true) ? ViewStates.Gone : ViewStates.Visible;

            // Label priority is: waiting once any order is subscribed, then expired at zero
            // seconds, otherwise the bid prompt.
            h.PrimaryBidButton.Text = _dataSet.Subscribed ? "AȘTEPTAȚI CONFIRMARE" : data.CurrentSeconds == 0 ? "TIMP EXPIRAT" : "PARTICIPĂ";

            // At position 0 both spacers get weight 0, so neither takes space. Other rows
            // alternate: with OrderStartOnLeft true, position 2 gives its left spacer weight 1,
            // and position 3 its right one.
            if (position == 0)
            {

                h.PrimaryBidButtonLeftSpace.LayoutParameters = GetWeight();
                h.PrimaryBidButtonRightSpace.LayoutParameters = GetWeight();
            }
            else if (State.OrderStartOnLeft)
            {
                h.PrimaryBidButtonLeftSpace.LayoutParameters = GetWeight(position % 2 == 0);
                h.PrimaryBidButtonRightSpace.LayoutParameters = GetWeight(position % 2 != 0);
            }
            else
            {
                h.PrimaryBidButtonLeftSpace.LayoutParameters = GetWeight(position % 2 != 0);
                h.PrimaryBidButtonRightSpace.LayoutParameters = GetWeight(position % 2 == 0);
            }


            // The color follows the Enabled value set above, so this step must stay after that
            // assignment.
            if (!h.PrimaryBidButton.Enabled)
            {
                h.PrimaryBidButton.SetBackgroundColor(disabledColor);
            }
            else
                h.PrimaryBidButton.SetBackgroundColor(orangeColor);

            // An active order without a confirmation gets its normal background unless a negative
            // ack arrived. Every other case, including expired time or a confirmation, forces the
            // dismiss button visible and uses the dismissed background. This overrides the
            // expanded-only visibility set earlier.
            if (data.CurrentSeconds > 0 && string.IsNullOrWhiteSpace(data.ConfirmationMessage))
            {
                if (data.AckReceived == false || data.AckResolution == true)
                {
                    h.Layout.SetBackgroundColor(data.GetBackgroundColor());
                }
                else
                {
                    h.DismissButton.Visibility = ViewStates.Visible;
                    h.Layout.SetBackgroundColor(data.GetDismissedBackgroundColor());
                }
            }
            else
            {
                h.DismissButton.Visibility = ViewStates.Visible;
                h.Layout.SetBackgroundColor(data.GetDismissedBackgroundColor());
            }
        }

        /// <summary>
        /// Builds a spacer of zero width and 75 pixels height. Weight 1 makes it take the row's
        /// free space, and weight 0 collapses it.
        /// </summary>
        private LinearLayout.LayoutParams GetWeight(bool show = false) => new LinearLayout.LayoutParams(0, 75, show ? 1f : 0f);

        public override int ItemCount => _dataSet.Count;

        /// <summary>
        /// Finds the row's views once, and routes every click through Identifier, which
        /// OnBindViewHolder reassigns on each bind. A recycled holder therefore always acts on the
        /// order it currently shows.
        /// </summary>
        public class ViewHolder : RecyclerView.ViewHolder
        {
            public string Identifier { get; set; }

            public LinearLayout Layout { get; }
            public TextView ClientName { get; }
            public TextView ClientAddress { get; }
            public TextView ClientDistance { get; }
            public TextView Comments { get; }
            public TextView Participants { get; }
            public TextView SecondsLeft { get; }
            public TextView Status { get; }
            public TextView OrderType { get; }
            public Button PrimaryBidButton { get; }
            public Space PrimaryBidButtonLeftSpace { get; }
            public Space PrimaryBidButtonRightSpace { get; }
            public Button PrimaryBidAdButton { get; }
            public Button SecondaryBidButton { get; }
            public Button ThirdBidButton { get; }
            public Button ForthBidButton { get; }

            public Button DismissButton { get; }
            public ProgressBar ProgressBar { get; }
            public LinearLayout AdditionalCommandsLayout { get; }

            public ViewHolder(View v,
                ApplicationState state,
                OrderData data,
                Action<string> listener,
                Action<string> remove,
                Action<string> bid,
                Action<string, short> change)
                : base(v)
            {

                Layout = (LinearLayout)v.FindViewById(Resource.Id.item_layout);
                ClientName = (TextView)v.FindViewById(Resource.Id.clientName);
                ClientDistance = (TextView)v.FindViewById(Resource.Id.clientDistance);
                ClientAddress = (TextView)v.FindViewById(Resource.Id.clientAddress);
                Comments = (TextView)v.FindViewById(Resource.Id.order_cost);
                Status = (TextView)v.FindViewById(Resource.Id.clientStatus);
                OrderType = (TextView)v.FindViewById(Resource.Id.orderType);
                PrimaryBidButton = (Button)v.FindViewById(Resource.Id.bidButton);
                PrimaryBidButtonLeftSpace = (Space)v.FindViewById(Resource.Id.bidButtonSpace1);
                PrimaryBidButtonRightSpace = (Space)v.FindViewById(Resource.Id.bidButtonSpace2);
                PrimaryBidAdButton = (Button)v.FindViewById(Resource.Id.bidAdButton);
                SecondaryBidButton = (Button)v.FindViewById(Resource.Id.bidButton1);
                ThirdBidButton = (Button)v.FindViewById(Resource.Id.bidButton2);
                ForthBidButton = (Button)v.FindViewById(Resource.Id.bidAdButton1);
                DismissButton = (Button)v.FindViewById(Resource.Id.dismissButton);
                ProgressBar = (ProgressBar)v.FindViewById(Resource.Id.progressbar);
                Participants = (TextView)v.FindViewById(Resource.Id.participantsCount);
                SecondsLeft = (TextView)v.FindViewById(Resource.Id.secondsLeft);
                AdditionalCommandsLayout = (LinearLayout)v.FindViewById(Resource.Id.additionalCommands);

                // The lambdas read Identifier and the state's bid times when clicked, not when
                // created. A changed preset is therefore sent on the next click, even before the
                // row is rebound.
                v.Click += (sender, args) => listener.Invoke(Identifier);
                DismissButton.Click += (sender, args) => remove.Invoke(Identifier);
                PrimaryBidButton.Click += (sender, args) => bid.Invoke(Identifier);
                PrimaryBidAdButton.Click += (sender, args) => change.Invoke(Identifier, state.BidTimePrimary);
                SecondaryBidButton.Click += (sender, args) => change.Invoke(Identifier, state.BidTimeSecondary);
                ThirdBidButton.Click += (sender, args) => change.Invoke(Identifier, state.BidTimeThird);
                ForthBidButton.Click += (sender, args) => change.Invoke(Identifier, state.BidTimeForth);
            }
        }
    }
}
