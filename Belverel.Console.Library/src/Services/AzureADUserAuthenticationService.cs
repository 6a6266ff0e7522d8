using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Library.Services
{
    /// <summary>
    /// Sign-in through Azure AD (OpenID Connect authorisation code flow): the user is sent to the tenant's
    /// authorise endpoint, the returned code is exchanged for an id token, and the user is looked up by the
    /// token's preferred_username (or upn/email).
    /// </summary>
    public class AzureADUserAuthenticationService : IUserAuthenticationService
    {
        private readonly IConnectionStringService _ConnectionStringService;
        private readonly IDataService _DataService;
        private readonly ILogService _LogService;
        private readonly ISecurityService _SecurityService;

        public AzureADUserAuthenticationService(IConnectionStringService connectionStringService, IDataService dataService, ILogService logService, ISecurityService securityService)
        {
            _ConnectionStringService = connectionStringService;
            _DataService = dataService;
            _LogService = logService;
            _SecurityService = securityService;
        }

        private string TenantId => _DataService.GetSystemSetting<string>(SystemSettingKey.AADTenantID, "common");
        private string ClientId => _DataService.GetSystemSetting<string>(SystemSettingKey.AADClientID, null);
        private string RedirectUrl => _DataService.GetSystemSetting<string>(SystemSettingKey.AADRedirectUrl, null);

        public bool IsFormsSignIn => false;

        public bool IsOauthSignIn => true;

        public bool CanSelectUserType => false;

        public bool CanChangePassword => false;

        public bool MustContainNumbers => false;

        public bool MustContainUpperCaseLetters => false;

        public bool MustContainLowerCaseLetters => false;

        public int MinPasswordLength => 0;

        public int MaxPasswordAttempts => 0;

        public TimeSpan LockTimeout => TimeSpan.Zero;

        public bool ChangePassword(User user, string currentPassword, string newPassword)
        {
            return false;
        }

        public bool IsValidPassword(string password)
        {
            return true;
        }

        public bool ValidatePassword(User user, string password)
        {
            // passwords are checked by Azure AD
            return false;
        }

        public User UsersGet(string logonName)
        {
            return _DataService.UsersGet(logonName);
        }

        public async System.Threading.Tasks.Task<User> UsersGetFromOpenIdConnect(string code, string state)
        {
            var form = $"grant_type=authorization_code&code={Uri.EscapeDataString(code ?? string.Empty)}&client_id={Uri.EscapeDataString(ClientId ?? string.Empty)}&redirect_uri={Uri.EscapeDataString(RedirectUrl ?? string.Empty)}&scope=openid%20profile%20email";
            var verifier = _DataService.GetSystemSetting<string>(SystemSettingKey.AADCodeVerify, null);
            if (!string.IsNullOrEmpty(verifier))
                form += $"&code_verifier={Uri.EscapeDataString(verifier)}";

            var http = new HttpWebRequestHelper();
            var response = JToken.Parse(http.PostRequestAsString(form, "application/x-www-form-urlencoded", $"https://login.microsoftonline.com/{Uri.EscapeDataString(TenantId)}/oauth2/v2.0/token"));

            var idToken = response["id_token"]?.ToObject<string>();
            if (string.IsNullOrEmpty(idToken))
                return null;

            var claims = ReadTokenPayload(idToken);
            var logonName = claims["preferred_username"]?.ToObject<string>() ?? claims["upn"]?.ToObject<string>() ?? claims["email"]?.ToObject<string>();
            if (string.IsNullOrEmpty(logonName))
                return null;

            var user = await _DataService.UsersGetAsync(logonName).ConfigureAwait(false);
            if (user == null || !user.Enabled)
            {
                await _LogService.LogEventAsync(LogSeverity.Audit, "Account", "SignIn-Failure  (" + logonName + ")", logonName).ConfigureAwait(false);
                return null;
            }

            if (String.IsNullOrEmpty(user.SignInToken))
                user.SignInToken = string.Format("{0}|{1}", user.LogonName, Guid.NewGuid());
            user.LastLoggedIn = DateTime.UtcNow;
            await _DataService.UsersUpdateSignInAsync(user).ConfigureAwait(false);
            return user;
        }

        private static JObject ReadTokenPayload(string jwt)
        {
            var parts = jwt.Split('.');
            if (parts.Length < 2)
                return new JObject();

            var payload = parts[1].Replace('-', '+').Replace('_', '/');
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            return JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
        }

        public System.Threading.Tasks.Task<SignInResult> SignInUserAsync(User user, string password)
        {
            return System.Threading.Tasks.Task.FromResult(user != null && user.Enabled ? SignInResult.OK : SignInResult.AccountFailure);
        }

        public async System.Threading.Tasks.Task SignOutUserAsync(User user)
        {
            if (user != null)
            {
                await _LogService.LogEventAsync(LogSeverity.Audit, "Account", "SignOut  (" + user.LogonName + ")", user.LogonName).ConfigureAwait(false);
                user.SignInToken = null;
                await _DataService.UsersUpdateSignInTokenAsync(user).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// A new PKCE code verifier is kept in the AADCodeVerify setting for the code exchange.
        /// </summary>
        public string GetRedirectUrl(string returnUrl, string state)
        {
            var verifierBytes = new byte[32];
            using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
                rng.GetBytes(verifierBytes);
            var verifier = Base64Url(verifierBytes);
            _DataService.SetSystemSetting(SystemSettingKey.AADCodeVerify, verifier);

            string challenge;
            using (var sha = System.Security.Cryptography.SHA256.Create())
                challenge = Base64Url(sha.ComputeHash(Encoding.ASCII.GetBytes(verifier)));

            return $"https://login.microsoftonline.com/{Uri.EscapeDataString(TenantId)}/oauth2/v2.0/authorize?client_id={Uri.EscapeDataString(ClientId ?? string.Empty)}&response_type=code&redirect_uri={Uri.EscapeDataString(RedirectUrl ?? string.Empty)}&response_mode=query&scope=openid%20profile%20email&state={Uri.EscapeDataString(state ?? string.Empty)}&code_challenge={challenge}&code_challenge_method=S256";
        }

        private static string Base64Url(byte[] value)
        {
            return Convert.ToBase64String(value).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        public IEnumerable<UserType> GetSupporttedUserTypes()
        {
            yield return UserType.AzureAdIdentity;
        }

        public User GetDefaultUser()
        {
            return new User
            {
                Enabled = true,
                Type = UserType.AzureAdIdentity
            };
        }
    }
}
