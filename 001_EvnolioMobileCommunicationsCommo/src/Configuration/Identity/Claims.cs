namespace Evnolio.Mobile.Communications.Common.Configuration.Identity
{
    /// <summary>
    /// Claims used to manage users and system access
    /// </summary>
    public static class Claims
    {
        /// <summary>
        /// Standard subject claim holding the user id.
        /// </summary>
        public const string Sub = "sub";

        /// <summary>
        /// will mark if the claimed email address is confirmed or not
        /// </summary>
        public const string Email = "email";

        /// <summary>
        /// this is a custom claim that gives us the relative path to the user account information on the server
        /// we chose to put it into the "profile" claims group, but could reside in its own claim to simultaneously serve as the "email" and "profile"
        /// </summary>
        public const string Identity = "user-identity";

        public const string FamilyName = "family-name";
        public const string GivenName = "given-name";

        /// <summary>
        /// tenant that this user is registered in
        /// </summary>
        public const string Tenant = "tenant-id";

        /// <summary>
        /// the identity is active
        /// </summary>
        public const string Access = "access-allowed";

        /// <summary>
        /// the phone that identifies a device
        /// </summary>
        public const string Phone = "phone";

        /// <summary>
        /// the real name of the user
        /// </summary>
        public const string InformalName = "informal-name";

        /// <summary>
        /// the role(s) that the user has 
        /// </summary>
        public const string Roles = "role";   // match with Microsoft.IdentityModel.JsonWebTokens.JwtRegisteredClaimNames.Role
    }
}
