namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    /// <summary>
    /// Returned to the client after registration.
    /// </summary>
    public class ClientRegisterResponseModel
    {
        /// <summary>
        /// Identification that will be shown to user
        /// If the system tenant was used will be a 10 chars random numeric number
        /// If not just the tenant code will be returned
        /// </summary>
        public string UserIdentification { get; set; }
    }
}
