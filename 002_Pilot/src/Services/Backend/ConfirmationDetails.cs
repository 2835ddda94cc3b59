/*
 * Plain data holder for a confirmation: cancellation and sent flags, an optional timestamp, a user
 * id and a cab label.
 */
using System;

namespace Pilot.Services.Backend
{
    public class ConfirmationDetails
    {
        public bool IsCancelled { get; set; }
        public DateTime? TimeStamp { get; set; }
        public string UserId { get; set; }
        public string CabLabel { get; set; }
        public bool Sent { get; set; }
    }
}
