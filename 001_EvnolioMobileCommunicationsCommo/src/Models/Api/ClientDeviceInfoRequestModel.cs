using System.ComponentModel.DataAnnotations;

namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    /// <summary>
    /// Device info sent by a client app. Every field except PhoneNumber is required and non-empty.
    /// </summary>
    public class ClientDeviceInfoRequestModel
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

        /// <summary>
        /// Phone number of client, required if identification is username
        /// </summary>
        [Phone]
        [MaxLength(30)]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Detailed info about device on which application is running
        /// </summary>
        [Required(AllowEmptyStrings = false)]
        [MaxLength(100)]
        public string DeviceInfo { get; set; }

        /// <summary>
        /// Version of application
        /// </summary>
        [Required(AllowEmptyStrings = false)]
        [MaxLength(10)]
        public string Version { get; set; }
    }
}
