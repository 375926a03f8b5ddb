namespace LicenseManagerLib.Model.Keycloak
{
    /// <summary>
    /// The OpenID client the licence manager signs in as; a public client has no secret.
    /// </summary>
    public class KeycloakClientAuthModel
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
    }
}
