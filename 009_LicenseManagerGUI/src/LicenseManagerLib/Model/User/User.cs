using System.Collections.Generic;

namespace LicenseManagerLib.Model.User
{
    public enum UserRole
    {
        None,
        Dealer,
        Admin
    }

    public enum OAUthProvider
    {
        Google,
        Facebook
    }

    /// <summary>
    /// A social account (Google, Facebook) of the user.
    /// </summary>
    public class OAuthUser
    {
        public OAUthProvider Provider { get; set; }
        public string Name { get; set; } = "";
        public string Email { get; set; } = "";
    }

    /// <summary>
    /// The sign-in data: login and password (or "dongle:"/"dornezoId:" prefixed secrets) and tokens.
    /// </summary>
    public class AuthorizedUser
    {
        public string Login { get; set; } = "";
        public string Pass { get; set; } = "";
        public bool IsAuthorized { get; set; }
        public bool IsAuthorizedViaBrowser { get; set; }
        public bool IsAuthorizedByDongle { get; set; }
        public Dongle.Dongle AuthorizedUserDongle { get; set; }
        public bool IsRememberMe { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
    }

    /// <summary>
    /// What the licence server knows of the user's company and rights.
    /// </summary>
    public class LicensedUser : AuthorizedUser
    {
        public UserRole Role { get; set; }
        public bool IsAdmin => Role == UserRole.Admin;
        public bool IsDealer { get; set; }
        public int CompanyId { get; set; }
    }

    public class User : LicensedUser
    {
        public string Name { get; set; } = "";
        public string Email { get; set; } = "";
        public string Phone { get; set; } = "";
        public List<OAuthUser> LinkedOAuthUsers { get; } = new List<OAuthUser>();
    }
}
