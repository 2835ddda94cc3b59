/*
 * Position reporting contract; IDispatchingHub extends it, and its method returns a Task.
 */
using Evnolio.Mobile.Communications.Common.Models.Api;
using System.Threading.Tasks;

namespace Evnolio.Mobile.Communications.Common.Services
{
    public interface ILocationTracking
    {
        Task UpdateCurrentLocation(UpdatePositionRequestModel request);
    }
}
