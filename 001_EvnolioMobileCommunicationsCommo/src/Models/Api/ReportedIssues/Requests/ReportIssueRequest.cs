using System;

namespace Evnolio.Mobile.Communications.Common.Models.Api.ReportedIssues.Requests
{
    /// <summary>
    /// Issue report tied to a ride: a name, who reported it and their type, the channel it came
    /// via, details and a timestamp.
    /// </summary>
    public class ReportIssueRequest: IRideIdentification
    {
        public string Name { get; set; }

        public string ReporterType { get; set; }

        public string Reporter { get; set; }

        public string Via { get; set; }

        public string Details { get; set; }

        public DateTime Timestamp { get; set; }

        public string RideIdentifier { get; set; }
    }
}
