using System.ComponentModel.DataAnnotations;

namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    /// <summary>
    /// Client registration request.
    /// </summary>
    public class ClientRegisterRequestModel
    {
        /// <summary>
        /// Tenant on which user will be identified
        /// Can be only "system" or "general"
        /// </summary>
        [Required(AllowEmptyStrings = false)]
        public string Tenant { get; set; }
    }
}
