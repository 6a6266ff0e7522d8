using System;
using System.Collections.Generic;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Library.Services
{
    /// <summary>
    /// Windows IUserAuthenticationService
    /// </summary>
    /// <remarks>
    /// This service uses the SSO credentials of the User to login and authenticate, because of this the Change Password and Sign In methods are disabled.
    /// </remarks>
    public class WindowsUserAuthenticationService : IUserAuthenticationService
    {
        private readonly IDataService _DataService;
        private readonly ILogService _LogService;

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowsUserAuthenticationService"/> class.
        /// </summary>
        /// <param name="dataService">The data service.</param>
        /// <param name="logService">The log service.</param>
        public WindowsUserAuthenticationService(IDataService dataService, ILogService logService)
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
            // False marks this as the single sign-on variant.
            get { return false; }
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
            // Always true, so the password argument is ignored and any enabled, unlocked user is
            // signed in. The failure and lock branches in SignInUserAsync are never reached.
            return true;
        }

        /// <summary>
        /// Sign in the user.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="password">The password.</param>
        public async System.Threading.Tasks.Task<SignInResult> SignInUserAsync(User user, string password)
        {
            if (user == null)
                return SignInResult.AccountFailure;

            if (!user.Enabled)
                return SignInResult.AccountFailure;

            // The lock check still applies, so a LockUntil set earlier keeps blocking sign-in
            // until it passes, even though validation itself never fails.
            if (user.LockUntil != null && DateTime.UtcNow < user.LockUntil.Value)
                return SignInResult.Locked;

            if (ValidatePassword(user, password)) {
                // An existing token is reused; a new one has the form "logonName|guid".
                if (String.IsNullOrEmpty(user.SignInToken))
                    user.SignInToken = string.Format("{0}|{1}", user.LogonName, Guid.NewGuid());
                // A successful sign-in clears the failure count and any lock, then saves the user.
                user.LastLoggedIn = DateTime.UtcNow;
                user.LockCount = 0;
                user.LockUntil = null;
                await _DataService.UsersUpdateSignInAsync(user).ConfigureAwait(false);
                return SignInResult.OK;
            }

            await _LogService.LogEventAsync(LogSeverity.Audit, "Account", "SignIn-Failure  (" + user.LogonName + ")", user.LogonName).ConfigureAwait(false);

            // Update User to lock the account
            user.LockCount++;
            // Unlike the forms variant, this does not check the AutoLock option; reaching
            // MaxPasswordAttempts (3) locks for LockTimeout (30 minutes).
            if (user.LockCount >= MaxPasswordAttempts) {
                user.LockUntil = DateTime.UtcNow.Add(LockTimeout);
                await _DataService.UsersUpdateSignInAsync(user).ConfigureAwait(false);
                await _LogService.LogEventAsync(LogSeverity.Audit, "Account", "SignIn-AccountLocked  (" + user.LogonName + ")", user.LogonName).ConfigureAwait(false);
                return SignInResult.Locked;
            }

            // The increased failure count is saved even when the account is not locked.
            await _DataService.UsersUpdateSignInAsync(user).ConfigureAwait(false);
            return SignInResult.PasswordFailure;
        }

        public User UsersGet(string logonName)
        {
            return _DataService.UsersGet(logonName);
        }

        public System.Threading.Tasks.Task<User> UsersGetFromOpenIdConnect(string code, string state)
        {
            // Not supported in this variant; it always throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// signs the out user.
        /// </summary>
        /// <param name="user">The user.</param>
        public async System.Threading.Tasks.Task SignOutUserAsync(User user)
        {
            if (user != null) {
                await _LogService.LogEventAsync(LogSeverity.Audit, "Account", "SignOut  (" + user.LogonName + ")", user.LogonName).ConfigureAwait(false);
                // Clearing the token and then saving it ends the session the token identified.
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
            // A null redirect means there is no sign-in page to send the user to.
            return null;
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
            return new User {
                Enabled = true,
                Type = UserType.Windows
            };
        }
    }
}
