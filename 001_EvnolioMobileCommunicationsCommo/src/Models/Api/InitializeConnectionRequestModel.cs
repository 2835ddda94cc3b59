/*
 * Connection setup request that names the AgentType; an unset value means Driver.
 */
using Evnolio.Mobile.Communications.Common.Services;

namespace Evnolio.Mobile.Communications.Common.Models.Api
{
    public class InitializeConnectionRequestModel
    {
        public AgentType Type { get; set; }
    }
}
