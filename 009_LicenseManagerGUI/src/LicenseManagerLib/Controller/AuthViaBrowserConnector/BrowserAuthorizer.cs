/*
 * Runs an OpenID Connect sign-in in the system browser and copies the resulting tokens and claims
 * onto a User. AuthorizeViaBrowser builds an OidcClient whose browser is a SystemBrowser bound to
 * a free loopback port. It writes that server URL to a temp file and awaits LoginAsync. Every
 * request the loopback server receives is routed through HandleHttpContext, which serves HTML
 * pages filled from resource templates and can start a fresh login after a logout. The two methods
 * share instance fields: HandleHttpContext sets authSuccesfullyCompleted, and AuthorizeViaBrowser
 * polls it before marking the user authorized.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Tokens;
using IdentityModel.OidcClient;
using System.Net.NetworkInformation;
using IdentityModel.Client;
using System.Threading;
using LicenseManagerLib.Model.ApiModel;
using LicenseManagerLib.Model.ApiModel.Responses;
using LicenseManagerLib.Model.Common;
using LicenseManagerLib.Model.Keycloak;
using LicenseManagerLib.Model.User;
using LicenseManagerLib.Controller.Log;
using LicenseManagerLib.Properties;
using Localizer = LicenseManagerLocalizer.Properties;

namespace LicenseManagerLib.Controller.AuthViaBrowserConnector
{
    public class BrowserAuthorizer
    {
        /// <summary>
        /// Public so other code can find the file that CreateTempFileWithServerUrl writes under the
        /// system temp directory.
        /// </summary>
        public static readonly string AUTH_LOCAL_SERVER_FILENAME = "SCLicenseManagerAuthLocalServer.txt";

        /// <summary>
        /// Static, so the client from the latest AuthorizeViaBrowser call on any instance is the
        /// one HandleHttpContext uses for logout and re-login.
        /// </summary>
        private static OidcClient _oidcClient = null; 
        /// <summary>
        /// Identity token and display name of the current session, set after each login and
        /// inserted into the page served for "getusername" requests.
        /// </summary>
        private string? _idToken = null;
        private string? _userName = null;
        
        /// <summary>
        /// Three-state flag polled by AuthorizeViaBrowser: null while waiting, true once the
        /// browser hits a hand-off marker, false on a failed re-login or any exception in
        /// HandleHttpContext.
        /// </summary>
        public bool? authSuccesfullyCompleted = null;
        public OidcClientOptions _oidcClientOptions;
        LoginResult _loginResult = null;
        /// <summary>
        /// State returned by PrepareLoginAsync in the logout branch; ProcessResponseAsync needs it
        /// to check the next code callback.
        /// </summary>
        AuthorizeState _authorizeState = null;

        /// <summary>
        /// Set to true only after the first LoginAsync returns. Code callbacks that arrive earlier
        /// are left to LoginAsync's own processing and are not handled as a re-login.
        /// </summary>
        private bool _canAuthAgain = false;
        
        User _user = null;
        /// <summary>
        /// Two-letter language of the calling thread's culture, captured for each login and mapped
        /// by GetKeycloakLocale for the sign-in and result pages.
        /// </summary>
        private string _currentTwoLetterISOLanguageName = "en";
        
        /// <summary>
        /// Returns a successful response with the access token only when a token arrives and
        /// HandleHttpContext later sets the flag to true. Timeout, cancellation or a false flag
        /// yield success false with no token. The passed user is filled in along the way.
        /// </summary>
        public async Task<AuthorizeResponseNewApi> AuthorizeViaBrowser(User user, CancellationToken cancelToken)
        {
            // Reset every per-login field so a reused instance cannot report a token, name or
            // completion flag left over from an earlier attempt.
            _idToken = null;
            _userName = null;
            _loginResult = null;
            _authorizeState = null;
            authSuccesfullyCompleted = null;
            _canAuthAgain = false;
            
            _user = user;  
            _currentTwoLetterISOLanguageName = System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
            
            Logger.Log("[LoginViaBrowser] Start");
            
            var result = new AuthorizeResponseNewApi();
            
            // The port is chosen here; the listener on it starts only when the OidcClient calls
            // SystemBrowser.InvokeAsync.
            var browser = new SystemBrowser(HandleHttpContext);
            // The redirect URI must use the same port the listener binds, for example port 50123
            // gives the loopback URL on 50123 with an empty path.
            var redirectUri = string.Format($"http://127.0.0.1:{browser.Port}");
            // Write failures are only logged, so login continues without the file.
            CreateTempFileWithServerUrl(redirectUri);

            KeycloakClientAuthModel clientDetails = PublicConstants.GetKeycloakWebClientAuth;
            
            var serverAddress = redirectUri;
            // The offline_access scope asks for a refresh token, which is later stored in the
            // user's Pass field.
            _oidcClientOptions = new OidcClientOptions
            {
                Authority = PublicConstants.KEYCLOAK_LICSYS_AUTHORITY_URL,
                ClientId = clientDetails.ClientId,
                ClientSecret = clientDetails.ClientSecret,
                RedirectUri = serverAddress,
                Scope = "openid profile email offline_access",
                FilterClaims = false,
                Browser = browser
            };
            _oidcClient = new OidcClient(_oidcClientOptions);
            string keycloakLocale = BrowserAuthorizer.GetKeycloakLocale(_currentTwoLetterISOLanguageName);
            
            var parameters = new Parameters(){{ "ui_locales", keycloakLocale }};
            // LoginAsync opens the browser through SystemBrowser, waits up to 300 seconds for the
            // redirect query string, then exchanges the code for tokens.
            LoginResult loginResult = await _oidcClient.LoginAsync(new LoginRequest
            {
                FrontChannelExtraParameters = parameters
            }, cancelToken);
            _loginResult = loginResult;
            
            // From here on, code callbacks on the still-running listener are treated as re-logins
            // after a logout.
            _canAuthAgain = true;
            
            // A null result or an empty access token covers timeout, user cancel and provider
            // errors; the response keeps its default values.
            if (_loginResult == null || _loginResult.AccessToken == null || _loginResult.AccessToken.IsNullOrEmpty())
            {
                Logger.Log("[LoginViaBrowser] End by timeout or cancelled by user");
                authSuccesfullyCompleted = false; 
                return result;
            }
            
            Logger.ExtendedLog("Got token via browser auth");
            _idToken = _loginResult.IdentityToken;
            Logger.ExtendedLog("Got id_token");

            // The result is filled in as successful now but is reverted below if the hand-off does
            // not finish.
            result.Token = _loginResult.AccessToken;
            result.success = true;
            result.message = "";
                        
            // The user is filled in before waiting, so a "getusername" request during the wait can
            // already show the name.
            ParseTokenDataToUser(_user, _loginResult);

            
            // Polls in 50 ms steps until HandleHttpContext sets the flag or the token is
            // cancelled. A re-login during the wait replaces _loginResult, so the refresh token
            // read below comes from the latest login.
            while (authSuccesfullyCompleted == null && !cancelToken.IsCancellationRequested)
            {
                await Task.Delay(50);
            }
            
            if (authSuccesfullyCompleted != null && (bool)authSuccesfullyCompleted)
            {
                _user.IsAuthorized = true;
                _user.IsAuthorizedViaBrowser = true;
                // Login falls back to an empty string when no email claim was found.
                _user.Login = _user.Email ?? "";
                // The Pass field holds the refresh token behind a fixed prefix, not a password.
                _user.Pass = "dornezoId:" + _loginResult.RefreshToken ;
            }
            else
            {
                // On cancellation or failure the token copied earlier is removed, so callers see
                // no usable credential.
                result.Token = null;
                result.success = false;
                result.message = "";
            }
            
            Logger.Log("[LoginViaBrowser] End");
            return result;
        }

        /// <summary>
        /// Each request is routed by a substring match on the raw query string. The checks run in
        /// order, so a query that contains several markers takes the first matching branch.
        /// needDispose is true only in the two hand-off branches, which shuts the listener down;
        /// otherwise the server keeps running through logout and re-login.
        /// </summary>
        private async Task<LoopbackHttpListener.ProcessContextResult> HandleHttpContext(HttpContext ctx){

            LoopbackHttpListener.ProcessContextResult res = new LoopbackHttpListener.ProcessContextResult();
            
            try
            { 
                // Both hand-off markers end the flow the same way: success page, flag true, server
                // shutdown.
                if (ctx.Request.QueryString.Value.Contains("auth-launcher-desktop-lm"))
                {
                    await SetResultLoginSuccessPageAsync(ctx.Request.QueryString.Value, ctx);
                    authSuccesfullyCompleted = true;
                    res.needDispose = true;
                }
                else if (ctx.Request.QueryString.Value.Contains("auth-desktop-lm"))
                {
                    await SetResultLoginSuccessPageAsync(ctx.Request.QueryString.Value, ctx);
                    authSuccesfullyCompleted = true;
                    res.needDispose = true;
                }
                else if (ctx.Request.QueryString.Value.Contains("getusername"))
                {
                    // The current name and token are read into locals and passed to the page,
                    // where either may be null if no login has completed yet.
                    string idToken = _idToken;
                    string userName = _userName;
                    await SetResultAuthSuccessAsync(ctx.Request.QueryString.Value, ctx, userName, idToken);
                }
                else if (ctx.Request.QueryString.Value.Contains("logout-success"))
                {
                    // Clearing the flag keeps AuthorizeViaBrowser waiting while the user signs in
                    // again, possibly with another account.
                    authSuccesfullyCompleted = null;
                    _loginResult = null;
                    _idToken = null;
                    _userName = null;
                    
                    string keycloakLocale = BrowserAuthorizer.GetKeycloakLocale(_currentTwoLetterISOLanguageName);
                    var parameters = new Parameters(){{ "ui_locales", keycloakLocale }};
                    // A new authorize request is prepared on the shared static client. Its start
                    // URL goes into the logout page, and its state is kept for the code callback
                    // that follows.
                    AuthorizeState authorizeState = await _oidcClient.PrepareLoginAsync(parameters);
                        
                    _authorizeState = authorizeState;
                    
                    await SetResultLogoutSuccessPageAsync(ctx.Request.QueryString.Value, ctx, authorizeState.StartUrl);
                }
                else
                {
                    // Any other GET gets the loader page first, including the redirect that
                    // carries the authorization code.
                    if (ctx.Request.Method == "GET")
                    {
                        await SetResultAuthLoaderPageAsync(ctx.Request.QueryString.Value, ctx);
                        
                        // A code callback after the first login is exchanged with the saved
                        // authorize state, and the user is filled in again from the new tokens.
                        if (_canAuthAgain && ctx.Request.QueryString.Value.Contains("code="))
                        {
                            LoginResult loginResult = await _oidcClient.ProcessResponseAsync(ctx.Request.QueryString.Value, _authorizeState);
                            _loginResult = loginResult;
                            
                            if (_loginResult == null || _loginResult.AccessToken == null || _loginResult.AccessToken.IsNullOrEmpty())
                            { 
                                authSuccesfullyCompleted = false; 
                            }
                                        
                            Logger.ExtendedLog("Got token via browser reauth");
                            _idToken = _loginResult.IdentityToken;
                            Logger.ExtendedLog("Got id_token from reauth");
                            ParseTokenDataToUser(_user, _loginResult);
                        }
                    }
                    else
                        if (ctx.Request.Method == "POST")
                    {
                        // POST requests are only accepted with a form-encoded body; anything else
                        // gets 415 Unsupported Media Type.
                        if (!ctx.Request.ContentType.Equals("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
                        {
                            ctx.Response.StatusCode = 415;
                        }
                        else
                        {
                            // The form body is read as UTF-8 text and the loader page is returned.
                            using (var sr = new StreamReader(ctx.Request.Body, Encoding.UTF8))
                            {
                                var body = await sr.ReadToEndAsync();
                                await SetResultAuthLoaderPageAsync(body, ctx);
                            }
                        }
                    }
                    else
                    {
                        // Verbs other than GET and POST get 405 Method Not Allowed.
                        ctx.Response.StatusCode = 405;
                    }
                }
            }
            catch (Exception ex)
            { 
                // Any exception ends the wait in AuthorizeViaBrowser as a failure.
                authSuccesfullyCompleted = false; 
                Logger.Error(ex);
            }

            return res;
        }

        /// <summary>
        /// Picks the success template by distribution flags, checking ency first, then ru, then the
        /// default, and fills its {{...}} placeholders. When userName or idToken is null, that
        /// placeholder is left unreplaced in the page.
        /// </summary>
        private async Task SetResultAuthSuccessAsync(string value, HttpContext ctx, string userName = null, string idToken = null)
        {
            try
            {
                ctx.Response.StatusCode = 200;
                ctx.Response.ContentType = "text/html";

                string result = Resources.auth_success;
                string clientId = PublicConstants.GetKeycloakWebClientAuth.ClientId;
                if (PublicConstants.IsEncyDist)
                {
                    result = Resources.auth_success_ency;
                } 
                else
                if (PublicConstants.IsRuDist)
                {
                    result = Resources.auth_success_ru;
                }

                string buildLiteral = PublicConstants.IsNightBuild ? "nb" : "rl";
                string urlCustomSchema = "LicenseManager" + PublicConstants.DEALER_ID.Replace("_", "") + buildLiteral + PublicConstants.CAM_VERSION.ToString() + "Launcher://";
                
                urlCustomSchema += "?lmlauncherauth";
                result = result.Replace("{{launcherUrl}}", urlCustomSchema);
                
                result = result.Replace("{{keycloak_base_url}}", PublicConstants.KEYCLOAK_LICSYS_AUTHORITY_URL);
                if (userName != null)
                {
                    result = result.Replace("{{userName}}", userName);
                }
                if (idToken != null)
                {
                    result = result.Replace("{{id_token_hint}}", idToken);
                }
                result = result.Replace("{{client-id}}", clientId);
                
                result = result.Replace("{{loaderAuthText}}", Localizer.Strings.DornezoBrowserLoaderAuthText);
                result = result.Replace("{{loginAsText}}", Localizer.Strings.DornezoBrowserLoginAs);
                result = result.Replace("{{openInDesktopAppText}}", Localizer.Strings.DornezoBrowserOpenInDesktopApp);
                result = result.Replace("{{btnNotWork}}", Localizer.Strings.BtnNotWork);
                result = result.Replace("{{forceAuth}}", Localizer.Strings.LinkForceAuth);
                result = result.Replace("{{browserNotText}}", Localizer.Strings.DornezoBrowserNotMsg);
                result = result.Replace("{{loginWithAnotherAccountText}}", Localizer.Strings.DornezoBrowserLoginWithAnotherAccount);
                
                string keycloakLocale = BrowserAuthorizer.GetKeycloakLocale(_currentTwoLetterISOLanguageName);
                result = result.Replace("{{keycloak_locale}}", keycloakLocale);
                
                await ctx.Response.WriteAsync(result);

                // The body is flushed so the browser receives the page right away, even though the
                // listener may be disposed shortly after.
                await ctx.Response.Body.FlushAsync();
            }
            catch (Exception ex)
            {
                // The same fallback is used in each page method: it logs the error and tries to
                // answer with status 400 and a short HTML error page.
                Logger.Error(ex);
                ctx.Response.StatusCode = 400;
                ctx.Response.ContentType = "text/html";
                await ctx.Response.WriteAsync("<h1>Invalid request.</h1>");
                await ctx.Response.Body.FlushAsync();
            }
        }

        /// <summary>
        /// Serves the page shown while the desktop app finishes sign-in; {{email}} is filled from
        /// data, which defaults to an empty string.
        /// </summary>
        private async Task SetResultAuthLoaderPageAsync(string value, HttpContext ctx, string data = "")
        {
            try
            {
                ctx.Response.StatusCode = 200;
                ctx.Response.ContentType = "text/html";
                
                string result = Resources.auth_loader;
                if (PublicConstants.IsEncyDist)
                {
                    result = Resources.auth_loader_ency;
                } else
                if (PublicConstants.IsRuDist)
                {
                    result = Resources.auth_loader_ru;
                }
                
                result = result.Replace("{{email}}", data);
                
                result = result.Replace("{{loaderAuthText}}", Localizer.Strings.DornezoBrowserLoaderAuthText);
                result = result.Replace("{{loaderForceGetUserNameText}}", Localizer.Strings.DornezoBrowserLoaderForceGetUserName);

                await ctx.Response.WriteAsync(result);

                await ctx.Response.Body.FlushAsync();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                ctx.Response.StatusCode = 400;
                ctx.Response.ContentType = "text/html";
                await ctx.Response.WriteAsync("<h1>Invalid request.</h1>");
                await ctx.Response.Body.FlushAsync();
            }
        }
        
        /// <summary>
        /// keycloakAuthUrl is the start URL from PrepareLoginAsync, inserted into the page so the
        /// browser can begin a new sign-in.
        /// </summary>
        private async Task SetResultLogoutSuccessPageAsync(string value, HttpContext ctx, string keycloakAuthUrl)
        {
            try
            {
                ctx.Response.StatusCode = 200;
                ctx.Response.ContentType = "text/html";
                
                string result = Resources.logout_success;
                if (PublicConstants.IsEncyDist)
                {
                    result = Resources.logout_success_ency;
                } else
                if (PublicConstants.IsRuDist)
                {
                    result = Resources.logout_success_ru;
                }
                
                result = result.Replace("{{keycloakAuthUrl}}", keycloakAuthUrl);
                
                result = result.Replace("{{logoutSuccessText}}", Localizer.Strings.DornezoBrowserLogoutSuccessMsg);
                result = result.Replace("{{logoutForceText}}", Localizer.Strings.DornezoBrowserLogoutForceMsg);

                await ctx.Response.WriteAsync(result);

                await ctx.Response.Body.FlushAsync();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                ctx.Response.StatusCode = 400;
                ctx.Response.ContentType = "text/html";
                await ctx.Response.WriteAsync("<h1>Invalid request.</h1>");
                await ctx.Response.Body.FlushAsync();
            }
        }
        
        /// <summary>
        /// Serves the final page after a hand-off marker; the listener is disposed right after this
        /// request.
        /// </summary>
        private async Task SetResultLoginSuccessPageAsync(string value, HttpContext ctx)
        {
            try
            {
                ctx.Response.StatusCode = 200;
                ctx.Response.ContentType = "text/html";
                
                string result = Resources.login_success;
                if (PublicConstants.IsEncyDist)
                {
                    result = Resources.login_success_ency;
                } else
                if (PublicConstants.IsRuDist)
                {
                    result = Resources.login_success_ru;
                }
                
                result = result.Replace("{{loginSuccessText}}", Localizer.Strings.DornezoBrowserLoginSuccessMsg);
                
                await ctx.Response.WriteAsync(result);

                await ctx.Response.Body.FlushAsync();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                ctx.Response.StatusCode = 400;
                ctx.Response.ContentType = "text/html";
                await ctx.Response.WriteAsync("<h1>Invalid request.</h1>");
                await ctx.Response.Body.FlushAsync();
            }
        }

        // '2 letter IETF language' code to Keycloak supported locale code
        private static string GetKeycloakLocale(string lngForSearch)
        {
            // English is the fallback when nothing matches, for example "xx" gives "en".
            string foundAlt = "en";
            
            List<string> avalibleLocales = new();
            avalibleLocales.Add("de");
            avalibleLocales.Add("no");
            avalibleLocales.Add("fi");
            avalibleLocales.Add("ru");
            avalibleLocales.Add("sv");
            avalibleLocales.Add("pt-BR");
            avalibleLocales.Add("lt");
            avalibleLocales.Add("lv");
            avalibleLocales.Add("it");
            avalibleLocales.Add("fr");
            avalibleLocales.Add("hu");
            avalibleLocales.Add("zh-CN");
            avalibleLocales.Add("es");
            avalibleLocales.Add("cs");
            avalibleLocales.Add("ar");
            avalibleLocales.Add("ja");
            avalibleLocales.Add("sk");
            avalibleLocales.Add("pl");
            avalibleLocales.Add("da");
            avalibleLocales.Add("ca");
            avalibleLocales.Add("nl");
            avalibleLocales.Add("tr");
            
            foreach( string lng in avalibleLocales)
            {
                // The input is lowercased and compared exactly with each entry, so "DE" gives
                // "de". A two-letter input can never equal the regional entries, hence the special
                // cases below.
                if (lngForSearch.ToLower().Equals(lng))
                {
                    foundAlt = lng;
                    break;
                }
                
                // These checks do not depend on the loop variable, so they apply on the first
                // pass: "pt" gives "pt-BR" and "zh" gives "zh-CN".
                if (lngForSearch.ToLower().Equals("pt"))
                {
                    foundAlt = "pt-BR";
                    break;
                }
                
                if (lngForSearch.ToLower().Equals("zh"))
                {
                    foundAlt = "zh-CN";
                    break;
                }
            }
            
            Logger.Log("Got locale for browser login = " + foundAlt);
            return foundAlt;
        }
        
        // save to temp file
        private static void CreateTempFileWithServerUrl(string redirectUri)
        {
            try
            {
                // GetTempPath ends with a directory separator, so plain concatenation forms a
                // valid path. The file is overwritten on each login.
                string tempFilePath = Path.GetTempPath() + AUTH_LOCAL_SERVER_FILENAME;
                File.WriteAllText(tempFilePath, redirectUri ?? "");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);   
            }
        }
        
        /// <summary>
        /// Copies both tokens onto the user, then decodes the access token's claims without
        /// checking its signature. Role, dealer status and company ID are reset first, so values
        /// from an earlier login don't survive. Claim types are compared case-insensitively. A
        /// malformed token makes ReadJwtToken throw to the caller. The display name falls back from
        /// the name claim to the email, then to preferred_username.
        /// </summary>
        private void ParseTokenDataToUser(User user, LoginResult result)
        {
            user.AccessToken = result.AccessToken;
            user.RefreshToken = result.RefreshToken;
            
            // parse token for Role and company ID
            var tokenString = result.AccessToken;
            var handler = new JwtSecurityTokenHandler();
            var jwtSecurityToken = handler.ReadJwtToken(tokenString);
            var claims = jwtSecurityToken.Claims;
            user.Role = default;
            user.IsDealer = false;
            user.CompanyId = 0;
            foreach (var claim in claims)
            {
                // Only the values "dealer" and "admin" set a role. If both appear, the later
                // claim's role wins but IsDealer stays true.
                if (claim.Type.ToLower().Equals("roles"))
                {
                    if (claim.Value.ToLower().Equals("dealer"))
                    {
                        user.Role = LicenseManagerLib.Model.User.UserRole.Dealer;
                        user.IsDealer = true;
                    }
                    else
                    if (claim.Value.ToLower().Equals("admin"))
                    {
                        user.Role = LicenseManagerLib.Model.User.UserRole.Admin;
                    }
                }
                if (claim.Type.ToLower().Equals("group"))
                {
                    // A non-numeric group value gives 0, and with several group claims the last
                    // one wins.
                    int.TryParse(claim.Value, out int i);
                    user.CompanyId = i;
                }
                
                if (claim.Type.ToLower().Equals("name"))
                {
                    user.Name = claim.Value;
                    _userName = user.Name;
                }
                
                if (claim.Type.ToLower().Equals("email"))
                {
                    user.Email = claim.Value;
                }
            }
            // _userName is not reset here; callers clear it before each login and on logout, so it
            // is null unless a name claim was just read.
            if (_userName == null && !user.Email.IsNullOrEmpty())
            {
                _userName = user.Email;
            }
            if (_userName == null)
            {
                // If several preferred_username claims exist, the last one wins.
                foreach (var claim in claims)
                {
                    if (claim.Type.ToLower().Equals("preferred_username"))
                    {
                        _userName = claim.Value;
                    }
                }
            }
        }
    }
}
