using System;
using System.Collections.Generic;
using System.Linq;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Library.Services
{
    /// <summary>
    /// Sign-in with user names and passwords kept by the server: the password is stored as a salted hash
    /// (Crypto.HashPassword) in the user's SignInHash.
    /// </summary>
    public class FormsUserAuthenticationService : IUserAuthenticationService
    {
        private readonly IDataService _DataService;
        private readonly ILogService _LogService;

        public FormsUserAuthenticationService(IDataService dataService, ILogService logService)
        {
            _DataService = dataService;
            _LogService = logService;
        }

        public bool IsFormsSignIn => true;

        public bool IsOauthSignIn => false;

        public bool CanSelectUserType => false;

        public bool CanChangePassword => true;

        public bool MustContainNumbers => true;

        public bool MustContainUpperCaseLetters => true;

        public bool MustContainLowerCaseLetters => true;

        public int MinPasswordLength => 8;

        public int MaxPasswordAttempts => 3;

        public TimeSpan LockTimeout => TimeSpan.FromMinutes(30);

        public bool ChangePassword(User user, string currentPassword, string newPassword)
        {
            if (user == null || !ValidatePassword(user, currentPassword) || !IsValidPassword(newPassword))
                return false;

            user.SignInHash = Crypto.HashPassword(newPassword);
            user.SignInChangePassword = 0;
            _DataService.UserUpdatePassword(user);
            _LogService.LogEvent(LogSeverity.Audit, "Account", "ChangePassword  (" + user.LogonName + ")", user.LogonName);
            return true;
        }

        public bool IsValidPassword(string password)
        {
            if (string.IsNullOrEmpty(password) || password.Length < MinPasswordLength)
                return false;
            if (MustContainNumbers && !password.Any(char.IsDigit))
                return false;
            if (MustContainUpperCaseLetters && !password.Any(char.IsUpper))
                return false;
            if (MustContainLowerCaseLetters && !password.Any(char.IsLower))
                return false;
            return true;
        }

        public bool ValidatePassword(User user, string password)
        {
            if (user == null || string.IsNullOrEmpty(user.SignInHash) || password == null)
                return false;

            return Crypto.VerifyHashedPassword(user.SignInHash, password);
        }

        public User UsersGet(string logonName)
        {
            return _DataService.UsersGet(logonName);
        }

        public System.Threading.Tasks.Task<User> UsersGetFromOpenIdConnect(string code, string state)
        {
            throw new NotSupportedException();
        }

        public async System.Threading.Tasks.Task<SignInResult> SignInUserAsync(User user, string password)
        {
            if (user == null)
                return SignInResult.AccountFailure;

            if (!user.Enabled)
                return SignInResult.AccountFailure;

            if (user.LockUntil != null && DateTime.UtcNow < user.LockUntil.Value)
                return SignInResult.Locked;

            if (ValidatePassword(user, password))
            {
                if (String.IsNullOrEmpty(user.SignInToken))
                    user.SignInToken = string.Format("{0}|{1}", user.LogonName, Guid.NewGuid());
                user.LastLoggedIn = DateTime.UtcNow;
                user.LockCount = 0;
                user.LockUntil = null;
                await _DataService.UsersUpdateSignInAsync(user).ConfigureAwait(false);
                return SignInResult.OK;
            }

            _LogService.LogEvent(LogSeverity.Audit, "Account", "SignIn-Failure  (" + user.LogonName + ")", user.LogonName);

            user.LockCount++;
            if (user.LockCount >= MaxPasswordAttempts && (user.Options & UserOptions.AutoLock) == UserOptions.AutoLock)
            {
                user.LockUntil = DateTime.UtcNow.Add(LockTimeout);
                await _DataService.UsersUpdateSignInAsync(user).ConfigureAwait(false);
                await _LogService.LogEventAsync(LogSeverity.Audit, "Account", "SignIn-AccountLocked  (" + user.LogonName + ")", user.LogonName).ConfigureAwait(false);
                return SignInResult.Locked;
            }

            await _DataService.UsersUpdateSignInAsync(user).ConfigureAwait(false);
            return SignInResult.PasswordFailure;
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

        public string GetRedirectUrl(string returnUrl, string state)
        {
            return @"/account/signin?returnUrl=" + returnUrl;
        }

        public IEnumerable<UserType> GetSupporttedUserTypes()
        {
            yield return UserType.Local;
        }

        public User GetDefaultUser()
        {
            return new User
            {
                Enabled = true,
                Type = UserType.Local,
                Options = UserOptions.AutoLock | UserOptions.CanChangePassword
            };
        }
    }
}
