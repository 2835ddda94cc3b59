/*
 * Authorization details that always report themselves as not valid.
 */
namespace Pilot.Logic
{
    public class InvalidAuthorizationDetails : AuthorizationDetails
    {
        public override bool IsValid => false;
    }
}
