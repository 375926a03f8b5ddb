namespace LicenseManagerLib.Controller.ApiConnector.Client_v2
{
    /// <summary>
    /// A person who can sign in, e.g. one whose login is written on a connected dongle.
    /// </summary>
    public class PersonDTO
    {
        public string Login { get; set; } = "";
        public string Name { get; set; } = "";
    }
}
