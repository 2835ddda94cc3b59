/*
 * User details returned for a lookup: phone number, informal name and active flag.
 */
namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    public class ClientUserInfoResponseModel
    {
        public string PhoneNumber { get; set; }

        public string InformalName { get; set; }

        public bool IsActive { get; set; }
    }
}
