using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using LicenseManagerLib.Controller.AuthViaBrowserConnector;
using ProjectsLib.Model.User;
using LicenseRole = LicenseManagerLib.Model.User.UserRole;
using LicenseUser = LicenseManagerLib.Model.User.User;

namespace ProjectsLib.Controller.Authorizer
{
    /// <summary>
    /// Signs the user in with the licence manager's browser sign-in, which goes through the
    /// session the licence manager opened in the browser, and gives HTTP clients that carry the
    /// user's token.
    /// </summary>
    public class Authorizer
    {
        public User User { get; private set; } = new User();

        /// <summary>
        /// Throws when the sign-in does not complete within five minutes; the user stays as before.
        /// </summary>
        public void Authorize()
        {
            LicenseUser signedIn = new LicenseUser();
            using CancellationTokenSource timeout = new CancellationTokenSource(TimeSpan.FromMinutes(5));
            var response = Task.Run(() => new BrowserAuthorizer().AuthorizeViaBrowser(signedIn, timeout.Token)).GetAwaiter().GetResult();
            if (!response.success || !signedIn.IsAuthorized)
            {
                throw new UnauthorizedAccessException("Not signed in " + response.message);
            }
            User = new User
            {
                Login = signedIn.Login,
                CompanyId = signedIn.CompanyId,
                BearerToken = response.Token,
                Role = signedIn.Role == LicenseRole.Admin ? UserRole.ADMIN : signedIn.Role == LicenseRole.Dealer ? UserRole.DEALER : UserRole.CLIENT
            };
        }

        public HttpClient GetAuthorizedHttpClient()
        {
            return GetAuthorizedHttpClient(false, 0);
        }

        /// <summary>
        /// With customTimeout, the client waits timeoutSeconds for an answer (an upload of a large
        /// project); otherwise HttpClient's default.
        /// </summary>
        public HttpClient GetAuthorizedHttpClient(bool customTimeout, int timeoutSeconds)
        {
            HttpClient client = new HttpClient();
            if (customTimeout)
            {
                client.Timeout = TimeSpan.FromSeconds(timeoutSeconds);
            }
            if (User.BearerToken.Length > 0)
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", User.BearerToken);
            }
            return client;
        }
    }
}
