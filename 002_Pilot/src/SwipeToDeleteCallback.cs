/*
 * Handles swipe gestures on an orders RecyclerView. Drag moves are rejected. A swiped order is
 * removed from the shared OrderCollection unless it is a subscribed order that still counts as
 * active, in which case a toast refuses the removal. OnSwiped uses the collection and adapter,
 * which only the five-argument constructor sets. Each swipe with a valid position, whether the
 * removal was allowed or refused, logs an App Center analytics event and then redraws all rows
 * through the adapter.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Pilot.Logic.Models;
using System;
using System.Linq;

namespace Pilot
{
    public class SwipeToDeleteCallback : ItemTouchHelper.SimpleCallback
    {
        OrderCollection _dataSet;
        Context _context;
        CustomOrdersRecyclerAdapter _adapter;


        public SwipeToDeleteCallback(int dragDirs, int swipeDirs, Context context) : base(dragDirs, swipeDirs)
        {
            _context = context;
        }


        public SwipeToDeleteCallback(int dragDirs, int swipeDirs, Context context, CustomOrdersRecyclerAdapter adapter, OrderCollection orders) : this(dragDirs, swipeDirs, context)
        {
            _adapter = adapter;
            _dataSet = orders;
        }

        /// <summary>
        /// This override and the ones for OnChildDrawOver and ClearView only defer to the base
        /// drawing, so no custom swipe visuals are added.
        /// </summary>
        public override void OnChildDraw(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
        {
            base.OnChildDraw(c, recyclerView, viewHolder, dX, dY, actionState, isCurrentlyActive);
        }

        public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target)
        {
            // Returning false reports that no move took place, so drag reordering has no effect.
            return false;
        }

        public override void OnChildDrawOver(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
        {
            base.OnChildDrawOver(c, recyclerView, viewHolder, dX, dY, actionState, isCurrentlyActive);
        }

        // Called when a user swipes left or right on a ViewHolder
        public override void OnSwiped(RecyclerView.ViewHolder viewHolder, [GeneratedEnum] int direction)
        {
            var position = viewHolder.AdapterPosition;

            // A negative adapter position means the holder is no longer bound to an item, and the
            // swipe is then ignored without logging or redrawing.
            if (position < 0) return;

            var swipedOrder = _dataSet.Orders[position];
            var identifier = swipedOrder.Identifier;

            // The count is taken before any removal, so when the swiped order is the only
            // subscribed one it equals 1.
            var numberOfSubscribedOrders = _dataSet.Orders.Where(o => o.Subscribed == true).Count();

            // Removal is allowed if the order is unsubscribed, cancelled, more than 20 seconds
            // past ScreenTimeLimit in UTC, carries a confirmation message, or had an
            // acknowledgement with a negative resolution. For example, a subscribed order with
            // limit 10:00:00 and no confirmation or acknowledgement, swiped at 10:00:15, is
            // refused.
            if (!swipedOrder.Subscribed || swipedOrder.IsCancelled || (DateTime.UtcNow > swipedOrder.ScreenTimeLimit.AddSeconds(20)) || !string.IsNullOrWhiteSpace(swipedOrder.ConfirmationMessage) || (swipedOrder.AckReceived && !swipedOrder.AckResolution))
            {
                _dataSet.Orders.RemoveAt(position);
                // SubscribedOrder is cleared only when the removed order was the sole subscribed
                // one and is left unchanged if others remain.
                if (swipedOrder.Subscribed && numberOfSubscribedOrders == 1)
                {
                    _dataSet.SubscribedOrder = null;
                }
            }
            else
            {
                Toast.MakeText(_context, "Nu puteți renunța la o comandă la care ați participat", ToastLength.Long)?.Show();
            }

            // The event is named ClearSubscribedOrder but is logged even when removal was refused
            // or the order was not subscribed.
            var analyticsRecord = new System.Collections.Generic.Dictionary<string, string> { { "RideIdentifier", identifier }, { "MethodName", "InAppSwipe" } };
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("ClearSubscribedOrder", analyticsRecord);

            _adapter.NotifyDataSetChanged();
        }

        public override void ClearView(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
        {
            base.ClearView(recyclerView, viewHolder);
        }
    }
}
