/*
 * Gathers the constant names, enums and timing values shared across the app. Most members are
 * plain string identifiers. The values in OrdersNotificationType are the property names
 * OrderCollection passes in PropertyChanged, and OrderDisplayTimes supplies the seconds from which
 * OrderCollection derives each order's bidding and on-screen deadlines. The three server addresses
 * are the only members read at run time, from environment variables.
 */
using System;

namespace Pilot.Logic
{
    public static class ApplicationStrings
    {
        public const string RegistrationCode = "REGISTRATION_CODE";
        public const string NanoCode = "NANO_CODE";
        public const string StoredTenant = "TENANT";

        public const string ApplicationId = "EvnolioPilotApp";
        public const string ApplicationOrdersLog = "EvnolioOrdersLog";
        public const string ApplicationLogEntries = "ApplicationLogEntries";

        public const string ApplicationMessagesLog = "EvnolioMessagesLog";
        public const string ApplicationDispatchMessagesLog = "EvnolioDispatchMessagesLog";
        public const string ApplicationDispatchMessagesReadReceiptsLog = "EvnolioDispatchMessagesReadReceiptsLog";

        public const string ApplicationAudioFilePrefix = "EvnolioDispatchAudioFile";
        public const string ApplicationAutoNightTime = "AutoNightTime";
		public const string ApplicationCurrentNightTime = "CurrentNightTime";
        public const string ApplicationHourOfStartAutoNightTime = "HourOfStartAutoNightTime";
        public const string ApplicationHourOfEndAutoNightTime = "HourOfEndAutoNightTime";

		public const string ApplicationStationSound = "StationSound";
		public const string ApplicationNoStationSound = "NoStationSound";
		public const string ApplicationNewMessageSound = "NewMessageSound";
		public const string ApplicationReminderSound = "ReminderSound";

		public const string ApplicationTextSize = "ApplicationTextSize";
		public const string ApplicationDisplayMap = "DisplayMap";
		public const string ApplicationWidgetTop = "WidgetTop";
		public const string ApplicationStationOverviewDefaultSort = "StationOverviewDefaultSort";

        public const string ActivationTimestamp = "ActivationTimestamp";

        // The three server addresses are settings; unset, they keep the addresses the app was built with.
        public static readonly string ConnectUrl = Environment.GetEnvironmentVariable("PILOT_CONNECT_URL") ?? "https://connect.dispatch.example";
        /// <summary>
        /// Being static readonly, each address is read once, when the class is first initialized,
        /// so changing the environment variable later does not affect the running process.
        /// </summary>
        public static readonly string IdentityUrl = Environment.GetEnvironmentVariable("PILOT_IDENTITY_URL") ?? "https://identity.example";
        public static readonly string DevApiUrl = Environment.GetEnvironmentVariable("PILOT_DEV_API_URL") ?? "https://10.0.2.2:44309";
    }

    /// <summary>
    /// Listeners of OrderCollection.PropertyChanged compare PropertyName to these values.
    /// OrderExpiration is raised both when a bidding window ends and when AddOrder replaces an
    /// order with the same Identifier. ConfirmedOrder comes both from the timer seeing a confirmed
    /// order and from RemoveOrder when the order was not cancelled.
    /// </summary>
    public static class OrdersNotificationType
    {
        public const string OrderTick = "OrderTick";
        public const string OrderExpiration = "OrderExpiration";
        public const string OrderAck = "OrderAck";
        public const string ConfirmedOrder = "ConfirmedOrder";
        public const string CancelledOrder = "CancelledOrder";
        public const string DismissOrders = "DismissOrders";
        public const string SubscribedOrderThatCanBeDismissed = "SubscribedOrderThatCanBeDismissed";
    }

    public enum StationOverviewState
    {
        All,
        Busy,
        Free
    }

    public enum StationOverviewSortCriteria
    {
        Distance,
        Alphabetic
    }

	public enum LogEntryType
	{
		RideReceived,
		SendBid,
		ChangeBid,
		RideConfirmation,
		NetworkAvailability,
		StationChange
	}

	public enum NotificationType
	{
		Station,
		NoStation
	}

	public enum MessageNotificationType
	{
		NewMessage,
		Reminder
	}

	public enum StationedDeviceChangeType
	{
		Join,
		Leave,
		Update
	}


	public enum SupervisorOverviewState
	{
		Calls,
		Penalties,
		Trolls
	}

	public enum SupervisorPenaltiesState
	{
		Penalties,
        Payment,
		Misc
	}

    /// <summary>
    /// All values are seconds counted from an order's Timestamp. The broadcast value sets the
    /// initial countdown and ParticipatingLimit, and the screen-time value sets ScreenTimeLimit;
    /// for example a dispatch-operator order in a station can be bid on for 9 s and stays listed
    /// until 15 s.
    /// </summary>
    public static class OrderDisplayTimes
    {
        // for dispatch operators
        public const short DispatchOperatorBroadcastStation = 9;
        public const short DispatchOperatorBroadcastNoStation = 12;
        public const short DispatchOperatorScreenTimeStation = 15;
        public const short DispatchOperatorScreenTimeNoStation = 17;

        // for clients
        public const short ClientBroadcast = 16;
        public const short ClientScreenTime = 21;
    }

    public enum CorrespondentType
    {
        Dispatch, 
        Driver, 
        Client
    }
}
