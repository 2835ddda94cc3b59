using Evnolio.Mobile.Communications.Common.Models.Api;
using System.Threading.Tasks;

namespace Evnolio.Mobile.Communications.Common.Services
{
    /// <summary>
    /// The order of the members sets their integer values; reordering breaks peers that serialize
    /// the enum as a number.
    /// </summary>
    public enum AgentType
    {
        Driver,
        Client,
        Operator,
        Administrator,
        System,
    }

    /// <summary>
    /// Messaging part of the hub. The method names match the Realtime constants of the same name.
    /// </summary>
    public interface ICommunication
    {
        /// <summary>
        /// Broadcast an announcement from admin, to be shown to drivers
        /// </summary>
        /// <param name="request"></param>
        Task SendAnnouncement(AnnouncementRequestModel request);

        Task SendMessage(MessageRequestModel request);

        Task SendMessageReadReceipts(DispatchMessageReadReceipt request);

        Task RequireEventLogDump(RequireEventLogDumpModel request);
    }

    /// <summary>
    /// The full hub contract. A connection must call InitializeConnection first.
    /// </summary>
    public interface IDispatchingHub: IRideBidding, ILocationTracking, ICommunication
    {
        /// <summary>
        /// Will add the connecting device to correct group and send response
        /// </summary>
        Task InitializeConnection(InitializeConnectionRequestModel request);
    }
}
