/*
 * Notification of a confirmation acknowledgement: the ride identifier, the driver user id and a
 * timestamp.
 */
using System;

namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    public class NotifyAcknowledgeConfirmationResponseModel: IRideIdentification
    {
        public string RideIdentifier { get; set; }

        public string DriverUserId { get; set; }

        public DateTime Timestamp { get; set; }
    }
}
