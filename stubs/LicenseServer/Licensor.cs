// Stand-in for the vendor's licence server, which is not part of this source and is not rebuilt.
// It always refuses: no sign-in, no licence, no download, no trial, no account change, no answers taken.
using System.Collections.Generic;
using LicenseManagerLib.Model.ApiModel.Responses;
using LicenseManagerLib.Model.License;
using LicenseManagerLib.Model.Responses;
using LicenseManagerLib.Model.User;
using Localizer = LicenseManagerLocalizer.Properties;

namespace LicenseManagerLib.Controller.ApiConnector.Client_v2
{
    /// <summary>
    /// The licence server's calls: sign-in, the user's licences, licence files, account changes.
    /// </summary>
    public class Licensor
    {
        private static T Refusal<T>() where T : Response, new()
        {
            return new T { success = false, message = Localizer.Strings.ServerMsgUnavailableServer };
        }

        public AuthorizeResponseNewApi Authorize(User user)
        {
            return Refusal<AuthorizeResponseNewApi>();
        }

        public RemoteLicense GetRemoteLicense(User user, long id, int timeoutSeconds)
        {
            return null;
        }

        public List<RemoteLicense> GetRemoteLicenses(User user, int timeoutSeconds)
        {
            return new List<RemoteLicense>();
        }

        /// <summary>
        /// Writes the licence's file into the folder and gives its path; null when refused.
        /// </summary>
        public string DownloadLicense(User user, long id, string folder)
        {
            return null;
        }

        public Response RequestTrial(User user)
        {
            return Refusal<Response>();
        }

        public Response ResetPassword(string loginOrEmail)
        {
            return Refusal<Response>();
        }

        public Response LinkSocialToUser(User user, OAuthUser oAuthUser)
        {
            return Refusal<Response>();
        }
    }

    /// <summary>
    /// Sends the user's questionnaire answers to the server.
    /// </summary>
    public class Personalizer
    {
        public bool SendQuizAnswers(User user, int quizId)
        {
            return false;
        }
    }
}
