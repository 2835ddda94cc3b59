/*
 * Penalty change notification that carries only the cab label.
 */
namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    public class PenaltyChangeResponseModel
    {
        public string CabLabel { get; set; }
    }
}
