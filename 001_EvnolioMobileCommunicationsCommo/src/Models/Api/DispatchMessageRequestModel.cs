/*
 * Dispatch messaging payloads: a read receipt listing the message identifiers that one recipient
 * read at one timestamp, and a message that carries its unique identifier, a time, the initiator
 * and the recipient with their types, and the text.
 */
using System;
using System.Collections.Generic;

namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    public class DispatchMessageReadReceipt
    {
        public List<string> MessageUniqueIdentifiers { get; set; }

        public DateTime Timestamp { get; set; }

        public string Recipient { get; set; }
    }

    public class DispatchMessageRequestModel
    {
        public string MessageUniqueIdentifier { get; set; }

        public DateTime Timestamp { get; set; }

        public string InitiatorType { get; set; }

        public string Initiator { get; set; }

        public string RecipientType { get; set; }

        public string Recipient { get; set; }

        public string TextContent { get; set; }
    }
}
