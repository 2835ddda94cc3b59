/*
 * Names shared by both ends of a realtime hub connection: group names, notification commands sent
 * to listeners, admin debug and maintenance commands, and top-level method names invoked on the
 * hub. Several top-level names equal method names on IDispatchingHub and the interfaces it
 * extends, such as InitializeConnection and UpdateCurrentLocation. Because these are const fields,
 * other assemblies compile the string values in, so a changed value takes effect there only after
 * they are rebuilt, and every sender and listener must use the same string.
 */
namespace Evnolio.Mobile.Communications.Common.ResourceIdentifiers.Api
{
    public class Realtime
    {
        /// <summary>
        /// Two group names; InitializeConnection is documented as adding a connecting device to the
        /// correct group.
        /// </summary>
        public class Groups
        {
            public const string Management = "management";
            public const string Mobile = "mobile";
        }

        /// <summary>
        /// Notification names use lowerCamel case. NotifyReadReceipt maps to the plural
        /// notifyReadReceipts, and NotifyMessage and NotifyMessageV2 are separate names, so read
        /// each value rather than deriving it from its field name.
        /// </summary>
        public class Commands
        {
            public const string NotifyRide = "notifyRide";
            public const string NotifyBid = "notifyBid";
            public const string NotifyChangeBid = "notifyChangeBid";
            public const string NotifyAcknowledgeBid = "notifyAcknowledgeBid";
            public const string TickRide = "tickRide";
            public const string NotifyConfirmBidder = "notifyConfirmBidder";
            public const string NotifyAcknowledgeConfirmation = "notifyAcknowledgeConfirmation";
            public const string NotifyRecreateRide = "notifyRecreateRide";
            public const string NotifyArrival = "notifyArrival";
            public const string NotifyCloseRide = "notifyCloseRide";
            public const string NotifyDeviceUpdatedListeningStatus = "notifyDeviceUpdatedListeningStatus";
            public const string NotifyDeviceUpdatedPosition = "notifyDeviceUpdatedPosition";
            public const string NotifyReconnectDetails = "notifyReconnectDetails";
            public const string NotifyDeviceStationChangeLeave = "notifyDeviceStationChangeLeave";
            public const string NotifyDeviceStationChangeJoin = "notifyDeviceStationChangeJoin";
            public const string NotifyDeviceStationChangeUpdate = "notifyDeviceStationChangeUpdate";
            public const string BroadcastAnnouncement = "broadcastAnnouncement";
            public const string NotifyMessage = "notifyMessage";
            public const string NotifyMessageV2 = "notifyMessageV2";
            public const string NotifyDispatchMessage = "notifyDispatchMessage";
            public const string NotifyReadReceipt = "notifyReadReceipts";
            public const string NotifyMessagesChange = "notifyMessagesChange";
            public const string NotifyRideMessagesChange = "notifyRideMessagesChange";
            public const string NotifyPenaltyChange = "notifyPenaltyChange";
            public const string NotifyIdentifierStatusChange = "notifyIdentifierStatusChange";
            public const string NotifyRequireEventLogDump = "notifyRequireEventLogDump";
        }

        /// <summary>
        /// Some entries reuse a Commands name with a Debug suffix, for example NotifyRide is
        /// notifyRideDebug here but notifyRide in Commands; the connection count and the stalled or
        /// stationed device entries have no Commands counterpart.
        /// </summary>
        public class AdminCommands
        {
            public const string NotifyRide = "notifyRideDebug";
            public const string NotifyBid = "notifyBidDebug";
            public const string NotifyAcknowledgeBid = "notifyAcknowledgeBidDebug";
            public const string NotifyConfirmBidder = "notifyConfirmBidderDebug";
            public const string NotifyUpdateConnectionCount = "notifyUpdateConnectionCount";
            public const string NotifyStalledCleanUp = "notifyStalledCleanUp";
            public const string NotifyStalledDevicesRemove = "notifyStalledDevicesRemove";
            public const string NotifyStalledStationedDevicesRemove = "notifyStalledStationedDevicesRemove";
            public const string NotifyStationedDevicesCompute = "notifyStationedDevicesCompute";
            public const string NotifyArrival = "notifyArrivalDebug";
            public const string NotifyCloseRide = "notifyCloseRideDebug";
        }

        /// <summary>
        /// Top-level method names use PascalCase, and each value equals its constant name.
        /// </summary>
        public const string InitializeConnection = "InitializeConnection";

        public const string CreateRide = "CreateRide";
        public const string UpdateRide = "UpdateRide";
        public const string CancelRide = "CancelRide";

        public const string SendBid = "SendBid";
        public const string ChangeBid = "ChangeBid";

        public const string AcknowledgeBid = "AcknowledgeBid";
        public const string ConfirmBidder = "ConfirmBidder";

        public const string AcknowledgeConfirmation = "AcknowledgeConfirmation";

        public const string SendArrivalNotification = "SendArrivalNotification";
        public const string CloseRide = "CloseRide";

        /// <summary>
        /// UpdateCurrentLocation equals the ILocationTracking method name.
        /// </summary>
        public const string UpdateListeningStatus = "UpdateListeningStatus";
        public const string AskForConfirmationResending = "AskForConfirmationResending";
        public const string UpdateCurrentLocation = "UpdateCurrentLocation";

        /// <summary>
        /// SendAnnouncement, SendMessage, SendMessageReadReceipts and RequireEventLogDump equal the
        /// ICommunication method names.
        /// </summary>
        public const string SendAnnouncement = "SendAnnouncement";

        public const string SendMessage = "SendMessage";
        public const string SendMessageReadReceipts = "SendMessageReadReceipts";

        public const string RequireEventLogDump = "RequireEventLogDump";
    }
}
