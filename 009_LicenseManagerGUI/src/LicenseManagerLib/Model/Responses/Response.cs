namespace LicenseManagerLib.Model.Responses
{
    /// <summary>
    /// The answer of a licence server call: whether it succeeded and the message to show.
    /// </summary>
    public class Response
    {
        public bool success { get; set; }
        public string message { get; set; } = "";
    }
}
