/*
 * Read-only ride identifier shared by the ride models that implement it.
 */
namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    public interface IRideIdentification
    {
        string RideIdentifier { get; }
    }
}
