/*
 * Shared state for the app. It holds registration and tenant data, the API endpoint,
 * authorization, dispatch announcements and messages, bid time presets, feature flags, night-time
 * settings, sound choices and the last known location. Unread counts and last items are computed
 * from the lists on every read, so they need no separate bookkeeping. When a list is null, its
 * counts are zero and its last item is null.
 */
using Android.Locations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pilot.Logic.Models
{
    public class ApplicationState
    {
        public string RegistrationCode { get; set; }
        public string NanoCode { get; set; }
        public string Tenant { get; set; }

        public string ApiUrl { get; set; }
        public string CabIdentifier { get; set; }
        public ActivePenalty ActivePenalty { get; set; }
        public AuthorizationDetails AuthorizationDetails { get; set; }

        public IList<SavedMessage> DispatchAnouncements { get; set; }
        /// <summary>
        /// Takes the last announcement in list order, not the newest by timestamp.
        /// </summary>
        public SavedMessage LastAnouncement => DispatchAnouncements?.LastOrDefault();
        public IList<ChatMessage> DispatchMessages { get; set; }
        /// <summary>
        /// Returns the last non-outgoing message in list order. It is null when the list is null or
        /// holds only outgoing messages.
        /// </summary>
        public ChatMessage LastIncomingDispatchMessage => DispatchMessages?.LastOrDefault(m => !m.Outgoing);
        public int UnreadDispatchMessages => DispatchMessages?.Count(dm => !dm.Outgoing && !dm.Read) ?? 0;
        /// <summary>
        /// Counts the unread messages this device sent, kept apart from the incoming unread count.
        /// </summary>
        public int UnreadOutgoingDispatchMessages => DispatchMessages?.Count(dm => dm.Outgoing && !dm.Read) ?? 0;
        public int UnreadAnouncements => DispatchAnouncements?.Count(a => !a.Read) ?? 0;
        /// <summary>
        /// Outgoing messages are left out. For example, 2 unread incoming messages plus 1 unread
        /// announcement give 3.
        /// </summary>
        public int UnreadIncoming => UnreadDispatchMessages + UnreadAnouncements;

        /// <summary>
        /// These are public fields, not properties, with four ascending preset values: 3, 5, 7 and
        /// 10.
        /// </summary>
        public short BidTimePrimary = 3;
        public short BidTimeSecondary = 5;
        public short BidTimeThird = 7;
        public short BidTimeForth = 10;

        public StationedDevice CurrentStationInfo { get; set; }

        public bool IsWebserviceHealthy { get; set; }

        /// <summary>
        /// Registration only needs a non-blank registration code. Activation is tracked on its own
        /// through IsActivated.
        /// </summary>
        public bool IsRegistered => !string.IsNullOrWhiteSpace(RegistrationCode);

        public bool IsActivated { get; set; }

        public DateTime? ActivationTimestamp { get; set; }

        /// <summary>
        /// Either a non-blank reason or a timestamp is enough to mark the device deactivated.
        /// </summary>
        public bool IsDeactivated => !string.IsNullOrWhiteSpace(DeactivationReason) || DeactivationTimestamp.HasValue;

        public bool IsUpdated { get; set; }

        public bool AllowNotifications { get; set; }

        public bool AllowStationTime { get; set; }

        public bool AllowPeekStationPosition { get; set; }

        public bool AllowAssignmentObservation { get; set; }

        public bool AllowCall { get; set; }

        public bool AllowProxyCall { get; set; }

        public bool AllowPeekPreviousOrderMessages { get; set; }
        public TimeSpan? TimeSpanPeekDispatchMessagesAfterReading { get; set; }
        public TimeSpan? TimeSpanPeekDispatchAnouncementsAfterReading { get; set; }

        public bool AutoNightTime { get; set; }
        public bool CurrentNightTime { get; set; }
        public short HourOfStartAutoNightTime { get; set; }
        public short HourOfEndAutoNightTime { get; set; }

        public bool DisplayMap { get; set; }

        public bool WidgetTop { get; set; }

        public bool IsSupervisor { get; set; }

        public bool OrderStartOnLeft { get; set; }

        public string BidRequestStationSoundName { get; set; }
        public string BidRequestNoStationSoundName { get; set; }
        public int BidRequestStationSoundResourceId { get; set; }
        public int BidRequestNoStationSoundResourceId { get; set; }

        public string NewMessageSoundName { get; set; }
        public string ReminderSoundName { get; set; }
        public int NewMessageSoundResourceId { get; set; }
        public int ReminderSoundResourceId { get; set; }

        public StationOverviewSortCriteria StationOverviewDefaultSort { get; set; }

        /// <summary>
        /// Text size is a public field that starts at 20.
        /// </summary>
        public short TextSize = 20;

        public string DeactivationReason { get; set; }
        public DateTime? DeactivationTimestamp { get; set; }
        public bool IsOccupied { get; set; }

        /// <summary>
        /// Coordinates used for the fallback location when no real location has been set.
        /// </summary>
        private const double DefaultLatitude = 44.190859;
        private const double DefaultLongitude = 28.650928;

        private Location _lastLocation;
        public Location LastLocation
        {
            get
            {
                // The default location is created lazily on first read. Setting null makes the
                // next read create the default again, so the getter never returns null.
                return _lastLocation ?? (_lastLocation = GetDefaultLocation());
            }
            set
            {
                _lastLocation = value;
            }
        }

        private Location GetDefaultLocation()
        {
            // The provider name "default-location" marks this fallback apart from real fixes.
            return new Location("default-location")
            {
                Latitude = DefaultLatitude,
                Longitude = DefaultLongitude
            };
        }

        public void ToggleAllowNotifications()
        {
            AllowNotifications = !AllowNotifications;
        }
    }
}
