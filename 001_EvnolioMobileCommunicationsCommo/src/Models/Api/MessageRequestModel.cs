/*
 * Messaging models: one message with a unique identifier, time, destination, sender, optional
 * context and both Content and TextContent; a batch of per-device message updates; and a batch of
 * per-ride marks that flag whether a ride has messages or unread driver messages, with
 * communication details such as arrival, the closing of the order window and two approval
 * workflows.
 */
using System;
using System.Collections.Generic;

namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    /// <summary>
    /// Ties a message to another entity by a type string plus an identifier.
    /// </summary>
    public class MessageContext
    {
        public string ContextType { get; set; }

        public string ContextIdentifier { get; set; }
    }

    public class MessageRequestModel
    {
        public string MessageUniqueIdentifier { get; set; }

        public DateTime Timestamp { get; set; }

        public string Destination { get; set; }

        public string SenderType { get; set; }

        public string SenderName { get; set; }

        public MessageContext Context { get; set; }

        public string Content { get; set; }

        public string TextContent { get; set; }

        public bool HasAudio { get; set; }
    }

    public class NotifyMessagesChangeRequestModel
    {
        public List<DeviceMessage> CurrentUpdates { get; set; }
    }

    /// <summary>
    /// Every value-type field here is nullable, so each can be absent as well as hold true, false
    /// or a time.
    /// </summary>
    public class DeviceMessage
    {
        public string ExternalCabLabel{ get; set; }

        public string CabIdentifier { get; set; }

        public DateTime? Inserted { get; set; }

        public bool? Incoming { get; set; }

        public string TextContent { get; set; }

        public bool? HasAudio { get; set; }

        public DateTime? FirstRead { get; set; }
    }

    public class NotifyRideMessagesChangeRequestModel
    {
        public List<RideMessageMark> CurrentUpdates { get; set; }
    }

    public class RideMessageMark
    {
        public string RideIdentifier { get; set; }

        public bool IsClientRide { get; set; }

        public bool HasMessages { get; set; }

        public bool HasDriverUnreadMessages { get; set; }

        public RideCommunicationDetails CommunicationDetails { get; set; }
    }

    public class RideCommunicationDetails
    {
        public DateTime? Arrived { get; set; }

        public DateTime? OrderWindowClosed { get; set; }

        public ApprovalWorkflow ClientContactRequest { get; set; }

        public ApprovalWorkflow ReinstateRequest { get; set; }
    }

    /// <summary>
    /// One request and its answer: when it was sent, the reply and who replied; Reply is a nullable
    /// bool holding true, false or null.
    /// </summary>
    public class ApprovalWorkflow
    {
        public DateTime? RequestSent { get; set; }

        public bool? Reply { get; set; }

        public string Replier { get; set; }
    }
}
