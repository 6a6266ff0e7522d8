/*
 * Declares sign-in outcomes and the authentication contract. It covers forms or OAuth mode flags,
 * password policy values, password checks and changes, and user lookup by logon name or by OpenID
 * Connect code and state. Sign-in, sign-out and redirect URL building complete it.
 */
using Belverel.Console.Library.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Belverel.Console.Library.Interfaces
{
  /// <summary>
  /// The numeric values are explicit, from 0 for OK up to 3 for Locked.
  /// </summary>
  public enum SignInResult
  {
    OK = 0,
    AccountFailure = 1,
    PasswordFailure = 2,
    Locked = 3,
  }

  public interface IUserAuthenticationService
  {
    bool IsFormsSignIn { get; }

    bool IsOauthSignIn { get; }

    bool CanSelectUserType { get; }

    bool CanChangePassword { get; }

    int MinPasswordLength { get; }

    int MaxPasswordAttempts { get; }

    bool MustContainNumbers { get; }

    bool MustContainUpperCaseLetters { get; }

    bool MustContainLowerCaseLetters { get; }

    TimeSpan LockTimeout { get; }

    /// <summary>
    /// ValidatePassword checks a password against a given user, whereas IsValidPassword takes only
    /// the password.
    /// </summary>
    bool ValidatePassword(User user, string password);

    User UsersGet(string logonName);

    Task<User> UsersGetFromOpenIdConnect(string code, string state);

    Task<SignInResult> SignInUserAsync(User user, string password);

    Task SignOutUserAsync(User user);

    bool ChangePassword(User user, string currentPassword, string newPassword);

    bool IsValidPassword(string password);

    string GetRedirectUrl(string returnUrl, string state);

    IEnumerable<UserType> GetSupporttedUserTypes();

    User GetDefaultUser();
  }
}
