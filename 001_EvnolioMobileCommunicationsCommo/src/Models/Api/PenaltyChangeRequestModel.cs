/*
 * Driver user id and cab label for a penalty change.
 */
namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    public class PenaltyChangeRequestModel
    {
        public string DriverUserId { get; set; }
        public string CabLabel { get; set; }
    }
}
