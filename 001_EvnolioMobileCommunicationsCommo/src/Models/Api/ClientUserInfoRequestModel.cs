/*
 * Lookup by user identification; validation rejects null, blank, or longer than 10 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    public class ClientUserInfoRequestModel
    {
        [Required(AllowEmptyStrings = false)]
        [MaxLength(10)]
        public string UserIdentification { get; set; }
    }
}
