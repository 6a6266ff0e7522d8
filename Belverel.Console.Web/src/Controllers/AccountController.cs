/*
 * Handles sign-in, sign-out and password changes through the container's user authentication
 * service. The service decides the mode: OAuth sign-in goes through Index and Callback, and forms
 * sign-in goes through SignIn. In the OAuth flow, Index stores a random state value in a
 * short-lived cookie, and Callback accepts the returned code only when its state matches that
 * cookie. Successful sign-ins set a persistent forms authentication cookie named by the user's
 * SignInToken. Redirect targets taken from the request pass through PathAndQueryOf and
 * LocalUrlOrRoot before they are used.
 */
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Library.Services;
using Belverel.Console.Web.Library;
using Belverel.Console.Web.Library.ViewModels;

namespace Belverel.Console.Web.Controllers
{
    using System;
    using System.Security.Cryptography;

    public class AccountController : DefaultController
    {
        public AccountController(IServiceContainer container) : base(container)
        {
            // The database schema version check runs only while the settings service reports that
            // it is not configured.
            DoDbSchemaVersionCheck = !Container.SettingsService.IsConfigured;
        }

        public ActionResult Index(string returnUrl)
        {
            if (Container.UserAuthenticationService.IsOauthSignIn)
            {
                // A new HMACSHA256 instance creates a random 64-byte key, and its Base64 text
                // serves as the one-time state value for the OAuth round trip.
                var key = Convert.ToBase64String(new HMACSHA256().Key);

                var cookie = new HttpCookie("_authstate", key);
                // The cookie expires after five minutes, so a callback that arrives later finds no
                // cookie and ends in permission denied.
                cookie.Expires = DateTime.UtcNow.AddMinutes(5);

                Response.SetCookie(cookie);

                // A null redirect URL from the service falls back to the site root.
                return Redirect(Container.UserAuthenticationService.GetRedirectUrl(returnUrl, key) ?? "/");
            }

            return Redirect(Container.UserAuthenticationService.GetRedirectUrl(returnUrl, null) ?? "/");
        }

        public ActionResult SignIn(string returnUrl)
        {
            if (!Container.UserAuthenticationService.IsFormsSignIn)
            {
                return new RedirectResult(NavigateHelper.ToPermissionDenied);
            }

            var model = new LogonViewModel { ReturnURL = returnUrl };
            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> SignIn(LogonViewModel model, string returnURL)
        {
            if (!Container.UserAuthenticationService.IsFormsSignIn)
            {
                return new RedirectResult(NavigateHelper.ToPermissionDenied);
            }

            if (ModelState.IsValid)
            {
                var user = Container.UserAuthenticationService.UsersGet(model.Username);

                var result = await Container.UserAuthenticationService.SignInUserAsync(user, model.Password);

                if (result == SignInResult.OK)
                {
                    // The persistent cookie stores the user's SignInToken as the authenticated
                    // name, not the logon name.
                    FormsAuthentication.SetAuthCookie(user.SignInToken, true);

                    // Users flagged to change their password are sent to the change page first,
                    // and it carries the return URL with it.
                    if (user.SignInChangePassword > 0)
                    {
                        // An absolute returnURL keeps only its path and query; a relative one is
                        // passed on as it is.
                        return new RedirectResult(NavigateHelper.ToChangePassword(string.IsNullOrEmpty(returnURL) ? "/" : PathAndQueryOf(returnURL)));
                    }

                    return new RedirectResult(string.IsNullOrEmpty(returnURL) ? "/" : LocalUrlOrRoot(PathAndQueryOf(returnURL)));

                }

                // A locked account adds its own message, then falls through so that the same field
                // errors are added as for any other failure.
                if (result == SignInResult.Locked)
                {
                    model.ErrorMessage = "Too many login attempts your account has been temporarily locked";
                }
            }

            // Execution reaches this point on an invalid model or on any result other than OK.
            // Both fields get the same message, so the page doesn't show which one was wrong.
            ModelState.AddModelError("Username", Resources.Resources.UsernamePasswordIncorrect);
            ModelState.AddModelError("Password", Resources.Resources.UsernamePasswordIncorrect);
            return View(model);
        }

        public async Task<ActionResult> SignOut()
        {
            // Only "User" role members are signed out through the service and sent to the logout
            // page. Everyone else only has the forms cookie cleared and sees the sign-out view.
            if (User.IsInRole("User"))
            {
                var user = Container.UserAuthenticationService.UsersGet(HttpContextHelper.UserName);

                await Container.UserAuthenticationService.SignOutUserAsync(user);

                FormsAuthentication.SignOut();

                return new RedirectResult(NavigateHelper.ToLogout);
            }

            FormsAuthentication.SignOut();

            return View();
        }

        [UserAuthorize]
        public ActionResult ChangePassword(string returnURL)
        {
            // When the service disallows all password changes, the user goes back to the return
            // URL if it is local, or to the root.
            if (!Container.UserAuthenticationService.CanChangePassword)
            {
                return new RedirectResult(LocalUrlOrRoot(returnURL));
            }

            var model = new ChangePasswordViewModel { ReturnURL = returnURL };

            var loggedOnUser = Container.UserAuthenticationService.UsersGet(HttpContextHelper.UserName);

            // If no user is found, the view still renders, with an empty username.
            if (loggedOnUser != null)
            {
                // Even when the service allows changes, each user also needs the CanChangePassword
                // option, or is sent home.
                if ((loggedOnUser.Options & UserOptions.CanChangePassword) != UserOptions.CanChangePassword)
                {
                    return new RedirectResult(NavigateHelper.ToHome);
                }

                model.Username = loggedOnUser.LogonName;
                model.MustChangePassword = loggedOnUser.SignInChangePassword > 0;
            }

            return View(model);
        }

        [UserAuthorize]
        [ValidateAntiForgeryToken]
        [HttpPost]
        public ActionResult ChangePassword(ChangePasswordViewModel model)
        {
            // The previous error message is cleared so that only this post's problems are shown.
            model.ErrorMessage = null;
            var loggedOnUser = Container.UserAuthenticationService.UsersGet(HttpContextHelper.UserName);

            if (loggedOnUser != null)
            {
                // A missing CanChangePassword option makes ModelState invalid, so every later
                // check and the change itself are skipped.
                if ((loggedOnUser.Options & UserOptions.CanChangePassword) != UserOptions.CanChangePassword)
                {
                    ModelState.AddModelError("Username", "Cannot Change User Password");
                }

                model.Username = loggedOnUser.LogonName;

                if (ModelState.IsValid)
                {
                    if (!string.Equals(model.NewPassword, model.ConfirmNewPassword))
                    {
                        model.ErrorMessage = "Invalid password, New Password and Confirm Password must be equal.";
                        ModelState.AddModelError("NewPassword", "Password Mismatch");
                        ModelState.AddModelError("ConfirmNewPassword", "Password Mismatch");
                    }

                    // The current password is only checked once the new and confirm values match.
                    if (ModelState.IsValid)
                    {
                        if (!Container.UserAuthenticationService.ValidatePassword(loggedOnUser, model.Password))
                        {
                            ModelState.AddModelError("Password", "Password Mismatch");
                        }
                    }

                    // The strength check runs even after earlier failures, so its message is added
                    // too. Only two combinations of rules extend the length message: all three
                    // character rules, or both letter cases without numbers. Any other combination
                    // mentions only the length.
                    if (!Container.UserAuthenticationService.IsValidPassword(model.NewPassword))
                    {
                        model.ErrorMessage = $"Invalid password, password minimum length {Container.UserAuthenticationService.MinPasswordLength}";

                        if (Container.UserAuthenticationService.MustContainNumbers && Container.UserAuthenticationService.MustContainLowerCaseLetters && Container.UserAuthenticationService.MustContainUpperCaseLetters)
                        {
                            model.ErrorMessage += " and must contain upper and lower case letters and a number";
                        }
                        else if (!Container.UserAuthenticationService.MustContainNumbers && Container.UserAuthenticationService.MustContainUpperCaseLetters && Container.UserAuthenticationService.MustContainLowerCaseLetters)
                        {
                            model.ErrorMessage += " and must contain upper and lower case letters";
                        }

                        ModelState.AddModelError("NewPassword", "Invalid Password");
                        ModelState.AddModelError("ConfirmNewPassword", "Invalid Password");
                    }

                    if (ModelState.IsValid)
                    {
                        // After the change, the forms cookie is cleared, so the user has to sign
                        // in again with the new password.
                        Container.UserAuthenticationService.ChangePassword(loggedOnUser, model.Password, model.NewPassword);

                        FormsAuthentication.SignOut();

                        return new RedirectResult(LocalUrlOrRoot(model.ReturnURL));
                    }
                }
            }

            return View(model);
        }

        private string LocalUrlOrRoot(string url)
        {
            return !string.IsNullOrEmpty(url) && Url.IsLocalUrl(url) ? url : "/";
        }

        private static string PathAndQueryOf(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) ? uri.PathAndQuery : url;
        }

        [HttpPost]
        public async Task<ActionResult> Callback(string code, string state)
        {
            // The "azuread-setup" state skips the cookie comparison and forwards the code to the
            // Azure AD completion page.
            if (string.Equals(state, "azuread-setup"))
            {
                return new RedirectResult(NavigateHelper.ToAzureADComplete(code));
            }

            if (Container.UserAuthenticationService.IsOauthSignIn)
            {
                var cookieState = Request.Cookies.Get("_authstate")?.Value;

                // The state must equal the value that Index stored in the cookie. A missing or
                // expired cookie, or a different state, falls through to permission denied.
                if (cookieState != null && string.Equals(cookieState, state))
                {
                    try
                    {
                        var user = await Container.UserAuthenticationService.UsersGetFromOpenIdConnect(code, state);

                        if (user != null)
                        {
                            FormsAuthentication.SetAuthCookie(user.SignInToken, true);
                            return new RedirectResult(NavigateHelper.ToHome);
                        }
                    }
                    catch (AzureADClientCredentialsException)
                    {
                        // A client credentials failure sends the code to the Azure AD completion
                        // page instead of denying access.
                        return new RedirectResult(NavigateHelper.ToAzureADComplete(code));
                    }
                }
            }

            // This covers every other outcome, including a null user and a request made while
            // OAuth sign-in is off.
            return new RedirectResult(NavigateHelper.ToPermissionDenied);
        }
    }
}
