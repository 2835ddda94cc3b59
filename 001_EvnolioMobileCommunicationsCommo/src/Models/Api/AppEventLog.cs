/*
 * Uploaded app event log: the app key, the content, a hash of it and the upload time.
 */
using System;

namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    public class AppEventLog
    {
        public string AppKey { get; set; }

        public string ContentHash { get; set; }

        public DateTime UploadTimestamp { get; set; }

        public string Content { get; set; }
    }
}
