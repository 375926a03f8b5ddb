namespace ProjectsLib.Model.User
{
    /// <summary>
    /// The signed-in user: login, role, company and the token the library's server takes. Before
    /// the sign-in the role is NONE and the token empty.
    /// </summary>
    public class User
    {
        public string Login { get; set; } = "";
        public UserRole Role { get; set; } = UserRole.NONE;
        public int CompanyId { get; set; }
        public string BearerToken { get; set; } = "";
    }
}
