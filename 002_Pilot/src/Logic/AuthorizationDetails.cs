using System;
using System.Threading.Tasks;

namespace Pilot.Logic
{
    /// <summary>
    /// Defines the details required to generate an authorization token.
    /// </summary>
    public class AuthorizationDetails
    {
        /// <summary>
        /// AppKey and IsValid are plain settable values; nothing in this class sets or checks them.
        /// </summary>
        public string AppKey { get; set; }
        public virtual bool IsValid { get; set; }
        /// <summary>
        /// Gets or sets a function that gets the access token when executed.
        /// </summary>
        public Func<Task<string>> GetAccessTokenLogic { get; set; }


        /// <summary>
        /// GetAccessTokenLogic must be assigned first; invoking a null delegate throws
        /// NullReferenceException.
        /// </summary>
        public async Task<string> GetAccessTokenAsync()
        {
            return await GetAccessTokenLogic();
        }
    }
}
