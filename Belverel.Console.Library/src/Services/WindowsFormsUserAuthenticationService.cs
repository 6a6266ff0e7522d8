using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Library.Services
{
    /// <summary>
    /// Windows Forms IUserAuthenticationService
    /// </summary>
    /// <remarks>
    /// This is used by the Windows Based Console app and is very similar to the DefaultUserAuthenticationService, however the User Management UI is hidden 
    /// and new users are not required. The default AdminUserAccount account is used to admin the system.
    /// 
    /// This service allows you to authenticate users on your local domain.
    /// </remarks>
    public class WindowsFormsUserAuthenticationService : IUserAuthenticationService
    {
        private readonly IDataService _DataService;
        private readonly ILogService _LogService;
        private const int LOGON32_PROVIDER_DEFAULT = 0;
        private const int LOGON32_LOGON_NETWORK = 3;

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowsFormsUserAuthenticationService"/> class.
        /// </summary>
        /// <param name="dataService">The data service.</param>
        /// <param name="logService">The log service.</param>
        public WindowsFormsUserAuthenticationService(IDataService dataService, ILogService logService)
        {
            _DataService = dataService;
            _LogService = logService;
        }

        /// <summary>
        /// Gets a value indicating whether this instance can have default user accounts.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance can have default user accounts; otherwise, <c>false</c>.
        /// </value>
        public bool IsFormsSignIn
        {
            // True here and false in the single sign-on variant, which is the flag that tells the
            // two services apart.
            get { return true; }
        }

        public bool IsOauthSignIn { get { return false; } }

        /// <summary>
        /// Gets a value indicating whether this instance can select user type.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance can select user type; otherwise, <c>false</c>.
        /// </value>
        public bool CanSelectUserType
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can change passwords.
        /// </summary>
        /// <value><c>true</c> if this instance can change passwords; otherwise, <c>false</c>.</value>
        public bool CanChangePassword
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether [must contain numbers].
        /// </summary>
        /// <value><c>true</c> if [must contain numbers]; otherwise, <c>false</c>.</value>
        public bool MustContainNumbers
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether [must contain upper case letters].
        /// </summary>
        /// <value><c>true</c> if [must contain upper case letters]; otherwise, <c>false</c>.</value>
        public bool MustContainUpperCaseLetters
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether [must contain lower case letters].
        /// </summary>
        /// <value><c>true</c> if [must contain lower case letters]; otherwise, <c>false</c>.</value>
        public bool MustContainLowerCaseLetters
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the min length of the password.
        /// </summary>
        /// <value>The length of the min password.</value>
        public int MinPasswordLength
        {
            get { return 8; }
        }

        /// <summary>
        /// Gets the max attempts till the account is locked.
        /// </summary>
        /// <value>The max password attempts.</value>
        public int MaxPasswordAttempts
        {
            get { return 3; }
        }

        /// <summary>
        /// Gets the length of the lock.
        /// </summary>
        /// <value>The length of the lock.</value>
        public TimeSpan LockTimeout
        {
            get { return TimeSpan.FromMinutes(30); }
        }

        /// <summary>
        /// Changes the password.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="currentPassword">The current password.</param>
        /// <param name="newPassword">The new password.</param>
        /// <returns></returns>
        public bool ChangePassword(User user, string currentPassword, string newPassword)
        {
            // Password changes are turned off, which matches CanChangePassword.
            return false;
        }

        /// <summary>
        /// Determines whether given password is valid.
        /// </summary>
        /// <param name="password">The password.</param>
        /// <returns>
        /// 	<c>true</c> if the specified password is valid; otherwise, <c>false</c>.
        /// </returns>
        public bool IsValidPassword(string password)
        {
            // Password rules are not enforced here; the domain owns the password.
            return true;
        }

        /// <summary>
        /// Validates the password.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="password">The password.</param>
        /// <returns></returns>
        public bool ValidatePassword(User user, string password)
        {
            // A network logon only checks the credentials. The token is never used beyond being
            // closed in the finally block.
            IntPtr token = IntPtr.Zero;

            try {

                // An "@" logon name is passed to LogonUser as two separate parts split on '@'; if
                // that call fails, the backslash check below still runs, so a name holding both
                // characters is tried both ways.
                if (user.LogonName.Contains("@")) {
                    StringSplit value = new StringSplit(user.LogonName, '@');
                        // UPN
                    if (LogonUser(value.Value1, value.Value2, password, LOGON32_LOGON_NETWORK, LOGON32_PROVIDER_DEFAULT,
                                  out token))
                        return true;
                }

                // Names holding a backslash are tried in this form. A name with neither "@" nor
                // "\" never calls LogonUser and always fails validation.
                if (user.LogonName.Contains(@"\")) {
                    StringSplit value = new StringSplit(user.LogonName, '\\');
                        // DOMAIN\USERNAME
                    if (LogonUser(value.Value2, value.Value1, password, LOGON32_LOGON_NETWORK, LOGON32_PROVIDER_DEFAULT,
                                  out token))
                        return true;
                }

            } finally {
                // LogonUser hands back a real handle only on success, so the token is closed once
                // here, whichever branch returned.
                if (!token.Equals(IntPtr.Zero))
                    CloseHandle(token);
            }

            return false;
        }

        /// <summary>
        /// Gets the specified logon name.
        /// </summary>
        /// <param name="logonName">The logon name.</param>
        /// <returns></returns>
        public User UsersGet(string logonName)
        {
            return _DataService.UsersGet(logonName);
        }

        /// <summary>
        /// Forms sign-in has no OpenID Connect flow, so this always throws.
        /// </summary>
        public System.Threading.Tasks.Task<User> UsersGetFromOpenIdConnect(string code, string state)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sign in the user.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="password">The password.</param>
        public async System.Threading.Tasks.Task<SignInResult> SignInUserAsync(User user, string password)
        {
            // A missing or disabled user returns AccountFailure before the password is checked, so
            // neither the lock count nor the audit log changes.
            if (user == null)
                return SignInResult.AccountFailure;

            if (!user.Enabled)
                return SignInResult.AccountFailure;

            // LockUntil is compared in UTC. Once it has passed, the user may try again, but
            // LockCount is cleared only by a successful sign-in.
            if (user.LockUntil != null && DateTime.UtcNow < user.LockUntil.Value)
                return SignInResult.Locked;

            if (ValidatePassword(user, password)) {
                // An existing token is kept, so sessions already holding it stay valid. A new
                // token has the form "logonName|guid".
                if (String.IsNullOrEmpty(user.SignInToken))
                    user.SignInToken = string.Format("{0}|{1}", user.LogonName, Guid.NewGuid());
                user.LastLoggedIn = DateTime.UtcNow;
                // On success the lock count and lock time are reset before saving, so earlier
                // failures no longer count toward a lock.
                user.LockCount = 0;
                user.LockUntil = null;
                await _DataService.UsersUpdateSignInAsync(user).ConfigureAwait(false);
                return SignInResult.OK;
            }

            // This uses the synchronous LogEvent, while the lock path below awaits LogEventAsync.
            _LogService.LogEvent(LogSeverity.Audit, "Account", "SignIn-Failure  (" + user.LogonName + ")", user.LogonName);

            // Update User to lock the account
            user.LockCount++;
            // The account locks only when the AutoLock option is set. Without it, LockCount keeps
            // rising and is saved, but the account never locks. With the limit at 3, the third
            // failure sets LockUntil to now plus 30 minutes.
            if (user.LockCount >= MaxPasswordAttempts && (user.Options & UserOptions.AutoLock) == UserOptions.AutoLock) {
                user.LockUntil = DateTime.UtcNow.Add(LockTimeout);
                await _DataService.UsersUpdateSignInAsync(user).ConfigureAwait(false);
                await _LogService.LogEventAsync(LogSeverity.Audit, "Account", "SignIn-AccountLocked  (" + user.LogonName + ")", user.LogonName).ConfigureAwait(false);
                return SignInResult.Locked;
            }

            // The increased failure count is saved even when no lock is applied, so failures add
            // up across sign-ins.
            await _DataService.UsersUpdateSignInAsync(user).ConfigureAwait(false);
            return SignInResult.PasswordFailure;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LogonUser(
            string lpszUsername,
            string lpszDomain,
            string lpszPassword,
            int dwLogonType,
            int dwLogonProvider,
            out IntPtr phToken
            );

        /// <summary>
        /// signs the out user.
        /// </summary>
        /// <param name="user">The user.</param>
        public async System.Threading.Tasks.Task SignOutUserAsync(User user)
        {
            if (user != null) {
                await _LogService.LogEventAsync(LogSeverity.Audit, "Account", "SignOut  (" + user.LogonName + ")", user.LogonName).ConfigureAwait(false);
                user.SignInToken = null;
                await _DataService.UsersUpdateSignInTokenAsync(user).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns the redirect Url to the 
        /// </summary>
        /// <param name="returnUrl">The return URL.</param>
        /// <param name="state"></param>
        /// <returns></returns>
        public string GetRedirectUrl(string returnUrl, string state)
        {
            // The returnUrl is appended as given, with no encoding.
            return @"/account/signin?returnUrl=" + returnUrl;
        }

        /// <summary>
        /// Gets the supportted user types.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<UserType> GetSupporttedUserTypes()
        {
            yield return UserType.Windows;
        }

        /// <summary>
        /// Gets the default user.
        /// </summary>
        /// <returns></returns>
        public User GetDefaultUser()
        {
            // This default user has no logon name, so ValidatePassword cannot succeed for it until
            // a name is set.
            return new User {
                Enabled = true,
                Type = UserType.Windows
            };
        }
    }
}
