namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    /// <summary>
    /// Credentials created for a driver device.
    /// </summary>
    public class DriverRegisterResponseModel
    {
        /// <summary>
        /// The created login username
        /// </summary>
        public string AppKey { get; set; }

        /// <summary>
        /// the created password
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 8 lower case letters that can be used by a driver to setup device in the application
        /// </summary>
        public string NanoCode { get; set; }
    }
}
