using System.ComponentModel.DataAnnotations;

namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    /// <summary>
    /// Driver registration request. Both licenses are required, at most 50 and 30 characters.
    /// </summary>
    public class DriverRegisterRequestModel
    {
        /// <summary>
        /// HackLicense (OperatorLicense)
        /// </summary>
        [Required(AllowEmptyStrings = false)]
        [MaxLength(50)]
        public string CabLicense { get; set; }

        /// <summary>
        /// Car registration number (bumper number)
        /// </summary>
        [Required(AllowEmptyStrings = false)]
        [MaxLength(30)]
        public string CarLicense { get; set; }
    }
}
