/*
 * Adds a sign-in token to the success flag and message inherited from Response.
 */
using LicenseManagerLib.Model.Responses;

namespace LicenseManagerLib.Model.ApiModel.Responses
{
    public class AuthorizeResponseNewApi : Response
    {
        public string Token { get; set; }
    }
}
