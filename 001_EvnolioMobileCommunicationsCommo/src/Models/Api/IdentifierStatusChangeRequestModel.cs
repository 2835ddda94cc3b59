/*
 * Driver user id and cab label for an identifier status change.
 */
namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    public class IdentifierStatusChangeRequestModel
    {
        public string DriverUserId { get; set; }

        public string CabLabel { get; set; }
    }
}
