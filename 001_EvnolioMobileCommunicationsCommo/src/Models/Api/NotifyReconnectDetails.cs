/*
 * State handed to a reconnecting device: its application key, cab label and active flag, any
 * active penalty, its stationing details, and the identifiers of the last message and the last
 * announcement.
 */
using Evnolio.Mobile.Communications.Common.Models.Api.Requests;
using System;

namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    public class NotifyReconnectDetails
    {
        public string ApplicationKey { get; set; }

        public string CabLabel { get; set; }

        public bool IsCurrentlyActive { get; set; }

        public ActivePenalty ActivePenalty { get; set; }

        public StationedDeviceViewModel StationedDevice { get; set; }

        public string LastMessageId { get; set; }

        public string LastAnnouncementId { get; set; }
    }

    /// <summary>
    /// Penalty code and name, with a start time and an end time that may each be null.
    /// </summary>
    public class ActivePenalty
    {
        public string Code { get; set; }
        public string Name { get; set; }

        public DateTime? Start { get; set; }
        public DateTime? End { get; set; }
    }
}
