/*
 * A started Android service that keeps one ride card floating over other apps in an overlay
 * window; OnCreate builds and adds the view once, and every later start command reuses it. Each
 * OnStartCommand intent does one of three things. A non-blank identifier while an unfinished ride
 * is shown counts as an extra ride. An "update" intent changes only the shown ride's state
 * (cancelled, expired, sold, confirmation status). Anything else replaces the card with a new
 * ride. _identifier, _expiredOrCancelledOrSold and _additionalSet carry this state between calls.
 * Tapping the card or its button starts LocationUpdatesService for the ride, and a long enough
 * left swipe broadcasts a dismissal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.CardView.Widget;
using AndroidX.LocalBroadcastManager.Content;
using Pilot.Logic;
using Boolean = Java.Lang.Boolean;

namespace Pilot.Services.FloatingWindowService
{
    [Service]
    public class FloatingWindowService : Service, View.IOnClickListener, View.IOnTouchListener
    {
        private const string PackagePrefix = "ro.lannomex.evnolio.pilot";
        public const string ActionDismissRideBroadcast = "ro.lannomex.evnolio.pilot.broadcast_dismiss_ride";
        public const string ExtraBidRide = "ro.lannomex.evnolio.pilot.bid_ride";

        /// <summary>
        /// The card's X must be below -125 px on release to dismiss it: a 200 px left drag ends at
        /// X = -200 and dismisses, while a 100 px drag snaps back.
        /// </summary>
        private const int MIN_SWIPE_DISTANCE = -125;


        private IWindowManager _windowManager;
        private CardView _floatingView;
        private TextView _clientName;
        private TextView _distance;
        private TextView _address;
        private TextView _comments;
        private TextView _additional;
        private TextView _status;
        private Button _acceptButton;

        /// <summary>
        /// Ride currently shown on the card; it is sent with every tap and dismissal.
        /// </summary>
        private string _identifier;
        /// <summary>
        /// Once true, new identifiers replace the shown ride instead of counting as extras; a
        /// new-ride intent resets it.
        /// </summary>
        private bool _expiredOrCancelledOrSold;
        private bool _startedSwiping;
        private float _originalX;
        /// <summary>
        /// A set, so the same extra ride arriving twice is counted once in the "curse suplimentare"
        /// line.
        /// </summary>
        private HashSet<string> _additionalSet;
        private bool _widgetTop;
        private WindowManagerLayoutParams _layoutParams;

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override void OnCreate()
        {
            base.OnCreate();

            _additionalSet = new HashSet<string>();

            // Inflated without a parent because the window manager hosts it directly at 209.
            _floatingView = LayoutInflater.From(this).Inflate(Resource.Layout.widget_ride, null) as CardView;
            _floatingView.SetOnTouchListener(this);

            _clientName = _floatingView.FindViewById<TextView>(Resource.Id.widget_ride_client_name);
            _distance = _floatingView.FindViewById<TextView>(Resource.Id.widget_ride_distance);
            _address = _floatingView.FindViewById<TextView>(Resource.Id.widget_ride_address);
            _comments = _floatingView.FindViewById<TextView>(Resource.Id.widget_ride_comments);
            _additional = _floatingView.FindViewById<TextView>(Resource.Id.widget_ride_additional);
            _status = _floatingView.FindViewById<TextView>(Resource.Id.widget_ride_status);
            _acceptButton = _floatingView.FindViewById<Button>(Resource.Id.widget_ride_acceptButton);
            _acceptButton.SetOnClickListener(this);

            // Full width and content height. Android O (API 26) and later require the
            // ApplicationOverlay type for app overlays, so older versions use Phone. NotFocusable
            // leaves key input with the app underneath while the card still gets touches.
            _layoutParams = new WindowManagerLayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.WrapContent,
                // Type
                Build.VERSION.SdkInt < BuildVersionCodes.O
                    ? WindowManagerTypes.Phone
                    : WindowManagerTypes.ApplicationOverlay,
                // Flags
                WindowManagerFlags.NotFocusable,
                // Format
                Format.Translucent);

            // GetSystemService returns a Java object, so JavaCast is needed to reach the window
            // manager interface.
            _windowManager = GetSystemService("window").JavaCast<IWindowManager>();
            _windowManager.AddView(_floatingView, _layoutParams);
        }

        [return: GeneratedEnum]
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            // A restart by the system brings no intent, so there is no ride to show.
            if (intent == null)
            {
                StopSelf();
                return StartCommandResult.NotSticky;
            }

            // Every start command re-reads the position, so any intent can move the card between
            // top and bottom; the default is top.
            _widgetTop = intent.GetBooleanExtra("widgetTop", true);
            _layoutParams.Gravity = _widgetTop ? GravityFlags.Top : GravityFlags.Bottom;
            _windowManager.UpdateViewLayout(_floatingView, _layoutParams);
            
            var identifier = intent.GetStringExtra("identifier");

            // Checked before the update branch, so any intent with a non-blank identifier arriving
            // while an unfinished ride is shown only adds an extra ride and changes nothing else.
            if (!string.IsNullOrWhiteSpace(_identifier) && !string.IsNullOrWhiteSpace(identifier) && !_expiredOrCancelledOrSold)
            {
                // The toast appears only for the first extra ride, so the driver is told once per
                // shown ride that extras are visible only in the app.
                if (_additionalSet.Count == 0)
                    Toast.MakeText(this, "Cursele suplimentare se pot vedea doar în aplicație", ToastLength.Short).Show();
                _additionalSet.Add(identifier);
                _additional.Text = $"{_additionalSet.Count} curse suplimentare";
                _additional.Visibility = ViewStates.Visible;
                return base.OnStartCommand(intent, flags, startId);
            }

            // Update intents change only button, color and status state; the ride's text fields
            // stay as they are.
            if (intent.GetBooleanExtra("update", false))
            {
                var identifiersString = intent.GetStringExtra("identifiers");
                // Comma-separated identifiers; the shown ride is affected only if its identifier
                // appears in the list.
                var identifiers = identifiersString.Split(',');

                // A cancel for a ride the driver has not subscribed to re-enables bidding on the
                // shown ride. If the same intent also lists the shown ride, the block below
                // disables the button again.
                if (!intent.GetBooleanExtra("subscribed", false) && intent.GetBooleanExtra("cancel", false) && !_expiredOrCancelledOrSold)
                {
                    EnableBidButton();
                }

                if (identifiers.Any(l => l == _identifier))
                {
                    if (intent.GetBooleanExtra("cancel", false))
                    {
                        _floatingView.SetCardBackgroundColor(Color.Red);
                        _acceptButton.Text = "COMANDĂ ANULATĂ";
                    }

                    // Red marks a cancelled or sold ride, so an expiry never overwrites it. When
                    // cancel and expire arrive together, cancel sets red first and the expiry is
                    // skipped.
                    if (intent.GetBooleanExtra("expire", false) && _floatingView.CardBackgroundColor?.DefaultColor != Color.Red.ToArgb())
                    {
                        _floatingView.SetCardBackgroundColor(Color.LightGray);
                        _acceptButton.Text = "TIMP EXPIRAT";
                    }

                    // Any listed match finishes the ride, even when neither cancel nor expire is
                    // set.
                    DisableBidButton();
                    _expiredOrCancelledOrSold = true;
                }

                var soldIdentifiersString = intent.GetStringExtra("soldIdentifiers");
                var soldIdentifiers = soldIdentifiersString?.Split(',');

                // The sold list is optional; a missing list counts as no match.
                if (soldIdentifiers?.Any(l => l == _identifier) ?? false)
                {
                    _floatingView.SetCardBackgroundColor(Color.Red);
                    _acceptButton.Text = "ALT TAXI";
                    DisableBidButton();
                    _expiredOrCancelledOrSold = true;
                }

                var confirmationMessage = intent.GetStringExtra("confirmationMessage");
                var acknowledgementReceived = intent.GetBooleanExtra("ackReceived", false);
                var acknowledgementResolution = intent.GetBooleanExtra("ackResolution", false);
                var acknowledgementMessage = intent.GetStringExtra("ackMessage");

                // The confirmation message wins over the acknowledgement message. The status is
                // hidden only when there is no confirmation and either no acknowledgement arrived
                // or it resolved positively. For example, ackReceived true with ackResolution
                // false shows it. The accept button shows exactly when the status is hidden.
                _status.Text = confirmationMessage ?? acknowledgementMessage;
                _status.Visibility = string.IsNullOrWhiteSpace(confirmationMessage) && (!acknowledgementReceived || acknowledgementResolution)
                    ? ViewStates.Gone : ViewStates.Visible;
                _acceptButton.Visibility = _status.Visibility == ViewStates.Visible ? ViewStates.Gone : ViewStates.Visible;

                return base.OnStartCommand(intent, flags, startId);
            }

            var clientName = intent.GetStringExtra("clientName");
            var distance = intent.GetStringExtra("distance");
            var address = intent.GetStringExtra("address");
            var comments = intent.GetStringExtra("comments");
            var subscribed = intent.GetBooleanExtra("subscribed", false);
            var option = intent.GetStringExtra("option"); 
            var textSize = intent.GetShortExtra("textSize", (short) 20);
            
            var newConfirmationMessage = intent.GetStringExtra("confirmationMessage");
            var newAcknowledgementReceived = intent.GetBooleanExtra("ackReceived", false);
            var newAcknowledgementResolution = intent.GetBooleanExtra("ackResolution", false);
            var newAcknowledgementMessage = intent.GetStringExtra("ackMessage");

            _clientName.TextSize = textSize;
            _distance.TextSize = textSize;
            _address.TextSize = textSize;
            _comments.TextSize = textSize;
            _acceptButton.TextSize = textSize;
            // The extras line stays at 14 for sizes below 30 and is otherwise halved with integer
            // division: 30 gives 15 and 41 gives 20.
            _additional.TextSize = textSize < 30 ? 14 : textSize / 2;

            // A missing extra keeps the previous text. Its visibility at 322 still depends on the
            // new clientName, so an absent name hides the field.
            if (clientName != null)
                _clientName.Text = clientName;
            if (distance != null)
                _distance.Text = distance;
            if (address != null)
                _address.Text = address;
            if (identifier != null)
                _identifier = identifier;

            // The field is hidden when the processed comments are blank.
            var processedComments = comments.ProcessComments(option);
            _comments.Text = processedComments;
            _comments.Visibility = !string.IsNullOrWhiteSpace(processedComments) ? ViewStates.Visible : ViewStates.Gone;
            _clientName.Visibility = string.IsNullOrWhiteSpace(clientName) ? ViewStates.Gone : ViewStates.Visible;
            _acceptButton.Visibility = ViewStates.Visible;
            _status.Text = newConfirmationMessage ?? newAcknowledgementMessage;
            _status.Visibility = string.IsNullOrWhiteSpace(newConfirmationMessage) && (!newAcknowledgementReceived || newAcknowledgementResolution)
                ? ViewStates.Gone : ViewStates.Visible;

            // EnableBidButton also restores the participate label, so a new ride never keeps a
            // finished ride's label.
            if (subscribed)
            {
                DisableBidButton();
                _acceptButton.Text = "AȘTEPTAȚI CONFIRMARE";
            }
            else
            {
                EnableBidButton();
            }
            
            // A freshly shown ride clears the finished flag and the extras counted for the old
            // one, so later rides count as extras again.
            _expiredOrCancelledOrSold = false;
            _additionalSet.Clear();
            _additional.Visibility = ViewStates.Gone;

            // Recoloring also clears the red or grey of a finished ride. This matters because the
            // expiry check reads the card color.
            _floatingView.SetCardBackgroundColor(intent.GetStringExtra("initiatorType").GetBackgroundColor(intent.GetBooleanExtra("inStation", false)));

            return base.OnStartCommand(intent, flags, startId);
        }

        /// <summary>
        /// Nulling the view makes OnTouch ignore any touches that arrive afterwards.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
            if (_floatingView != null)
            {
                _windowManager.RemoveView(_floatingView);
                _floatingView = null;
            }
        }

        public void OnClick(View v)
        {
            // Only the button places a bid; tapping the card body opens the ride without bidding.
            if (v.Id == Resource.Id.widget_ride_acceptButton)
                BringAppInFrontWithCurrentOrderSelected(true);
        }

        /// <summary>
        /// A down event records the finger's X. Only leftward moves drag the card, and rightward
        /// moves are ignored. On release, a swipe past the threshold slides the card out and
        /// dismisses the ride, a shorter swipe snaps back with a hint, and a release with no
        /// leftward move counts as a tap. Returning true consumes every event on the card.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e)
        {
            if (_floatingView == null)
                return false;

            var viewWidth = _floatingView.Width;

            if (e.Action == MotionEventActions.Down)
                _originalX = e.RawX;
            if (e.Action == MotionEventActions.Move && e.RawX < _originalX)
            {
                // A zero duration makes the card track the finger immediately.
                _floatingView.Animate()
                .X(e.RawX - _originalX)
                .SetDuration(0)
                .Start();

                _startedSwiping = true;
            }
            if (e.Action == MotionEventActions.Up)
            {
                if (_startedSwiping)
                {
                    if (_floatingView.GetX() < MIN_SWIPE_DISTANCE)
                    {
                        _floatingView.Animate()
                        .X(-viewWidth)
                        .SetDuration(150)
                        .WithEndAction(new Java.Lang.Runnable(() =>
                        {
                            // Dismissal is broadcast only after the slide-out animation ends.
                            DismissCurrent();
                        }))
                        .Start();
                    }
                    else
                    {
                        _floatingView.Animate()
                        .X(0)
                        .SetDuration(350)
                        .Start();

                        // Only the snap-back resets the flag, so the next press starts as a tap
                        // again.
                        _startedSwiping = false;

                        Toast.MakeText(this, "Trageți mai mult de cursă către stânga dacă vreți să o eliminați de pe ecran", ToastLength.Short)?.Show();
                    }
                }
                else
                {
                    BringAppInFrontWithCurrentOrderSelected();
                }
            }

            return true;
        }

        /// <summary>
        /// Starts LocationUpdatesService with the ride identifier; the participate extra is added
        /// only when the button asked for a bid.
        /// </summary>
        private void BringAppInFrontWithCurrentOrderSelected(bool placeBid = false)
        {
            var intent = new Intent(this, typeof(LocationUpdatesService));
            intent.PutExtra(ExtraBidRide, _identifier);
            if (placeBid)
                intent.PutExtra("ro.lannomex.evnolio.pilot.bid_participate", true);
            StartService(intent);
        }

        private void DismissCurrent()
        {
            // Goes through LocalBroadcastManager, so only receivers inside this app see the
            // dismissal of this identifier.
            var intent = new Intent(ActionDismissRideBroadcast);
            intent.PutExtra(ExtraBidRide, _identifier);
            intent.PutExtra("dismiss", true);
            LocalBroadcastManager.GetInstance(ApplicationContext).SendBroadcast(intent);
        }

        private void EnableBidButton()
        {
            // Restores the bid state a new or re-enabled ride starts in: yellow, clickable,
            // participate label.
            var yellow = Color.ParseColor("#FFC107");
            _acceptButton.SetBackgroundColor(yellow);
            _acceptButton.Enabled = true;
            _acceptButton.Text = "PARTICIPĂ";
        }

        /// <summary>
        /// Leaves the label untouched, so callers set "AȘTEPTAȚI CONFIRMARE" or keep their
        /// cancelled or sold text.
        /// </summary>
        private void DisableBidButton()
        {
            var grey = new Color(214, 215, 215);
            _acceptButton.Enabled = false;
            _acceptButton.SetBackgroundColor(grey);
        }
    }
}
