using System.ComponentModel.DataAnnotations;

namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    /// <summary>
    /// Validation uses data annotations. An empty string fails Required because AllowEmptyStrings
    /// is false.
    /// </summary>
    public class ClientDeviceChangeNameRequestModel
    {
        /// <summary>
        /// Application key used to identify device
        /// </summary>
        [Required(AllowEmptyStrings = false)]
        [MaxLength(50)]
        public string AppKey { get; set; }

        /// <summary>
        /// Name of client
        /// </summary>
        [Required(AllowEmptyStrings = false)]
        [MaxLength(50)]
        public string Name { get; set; }
    }
}
