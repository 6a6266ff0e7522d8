/*
 * Serves the admin pages for user accounts: the user list, an edit dialog that creates or updates
 * a user, a password reset dialog, and deletion. GET actions build a UserViewModel and return it
 * as a partial view. POST actions write through Container.DataService and always end with a
 * redirect to the user profiles page, even when the model is invalid or the user is not found.
 * Index needs only the class-level UserAuthorize, while every other action also requires
 * AdminAuthorize.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Controllers;
using Belverel.Console.Web.Library;
using Belverel.Console.Web.Library.ViewModels;
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Web.Mvc;

namespace Belverel.Console.Web.Areas.Settings.Controllers
{
    [UserAuthorize]
    public class UserProfilesController : DefaultController
    {
        public UserProfilesController(IServiceContainer container) : base(container) { }

        public ActionResult Index()
        {
            ViewData["MenuItem"] = TabPage.UserProfiles.ToString();

            var view = Container.DataService.UsersListGet().Select(p => new UserViewModel(TimeZoneManager, p));

            return View(view);
        }

        [AdminAuthorize]
        public ActionResult Edit(int? id)
        {
            ViewData["MenuItem"] = TabPage.UserProfiles.ToString();

            // A missing id, or an id with no stored user, falls back to the default user supplied
            // by the authentication service.
            var defaultUser = Container.UserAuthenticationService.GetDefaultUser();

            var vm = id.HasValue
                ? new UserViewModel(TimeZoneManager, Container.DataService.UsersGet(id.Value) ?? defaultUser)
                : new UserViewModel(TimeZoneManager, defaultUser);

            // Password changes apply only to Internal and Local users, matching the type check in
            // the Password POST action. Sign-out is offered under forms sign-in or for LDAP users.
            vm.ChangePasswordEnabled = vm.UserType == UserType.Internal || vm.UserType == UserType.Local;
            vm.CanSignOut = Container.UserAuthenticationService.IsFormsSignIn || vm.UserType == UserType.LDAP;

            // A saved user (ID above zero) is offered every user type; otherwise the list is
            // limited to the types the authentication service supports.
            vm.UserTypeList = vm.ID > 0
                ? UserViewModel.GetUserTypeList()
                : UserViewModel.GetUserTypeList(Container.UserAuthenticationService.GetSupporttedUserTypes());

            vm.CanSelectUserType = Container.UserAuthenticationService.CanSelectUserType;

            return PartialView(vm);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [AdminAuthorize]
        public async Task<ActionResult> Edit(UserViewModel model, bool admin, bool agent, bool unlock, bool autoLock, bool canChangePassword, bool signout)
        {
            ViewData["MenuItem"] = TabPage.UserProfiles.ToString(); 

            // An invalid model skips all writes but still redirects to the profiles page.
            if (ModelState.IsValid)
            {
                if (model.ID > 0)
                {
                    var user = Container.DataService.UsersGet(model.ID);

                    if (user != null)
                    {
                        // Sign-out takes precedence and returns before any field, role or option
                        // from the form is saved.
                        if (signout)
                        {
                            await Container.UserAuthenticationService.SignOutUserAsync(user);
                            return new RedirectResult(NavigateHelper.ToUserProfiles);
                        }

                        user.Name = model.Name;
                        user.LogonName = model.LogonName;
                        user.EmailAddress = model.EmailAddress;
                        user.Enabled = model.Enabled;

                        // Administrator always comes with User, and User is kept even when
                        // Administrator is removed. For example, roles User|Administrator|Agent
                        // with admin unchecked become User|Agent.
                        if (admin)
                            user.Roles = user.Roles | UserRole.Administrator | UserRole.User;
                        else
                            user.Roles = (user.Roles | UserRole.User) & ~UserRole.Administrator;

                        if (agent)
                            user.Roles = user.Roles | UserRole.Agent | UserRole.User;
                        else
                            user.Roles = (user.Roles | UserRole.User) & ~UserRole.Agent;

                        // OR-ing the flag in and then masking it out clears it whatever its prior
                        // state. For example, AutoLock|CanChangePassword with autoLock unchecked
                        // leaves CanChangePassword.
                        if (autoLock)
                            user.Options = user.Options | UserOptions.AutoLock;
                        else
                            user.Options = (user.Options | UserOptions.AutoLock) & ~UserOptions.AutoLock;

                        if (canChangePassword)
                            user.Options = user.Options | UserOptions.CanChangePassword;
                        else
                            user.Options = (user.Options | UserOptions.CanChangePassword) & ~UserOptions.CanChangePassword;

                        // Profile, roles and options are saved first; the unlock below writes the
                        // sign-in fields through a separate call.
                        Container.DataService.UserUpdate(user);

                        if (unlock)
                        {
                            // Unlocking clears the failed-attempt count, the lock expiry and the
                            // stored sign-in token.
                            user.LockCount = 0;
                            user.LockUntil = null;
                            user.SignInToken = null;
                            await Container.DataService.UsersUpdateSignInAsync(user);
                        }

                        // Drops the cached role lookup keyed by the saved logon name, so later
                        // role reads for that name are not served from the cache.
                        Belverel.Console.Library.Cache.ExpireCacheItem(string.Format("UsersGetUserRoles/{0}", user.LogonName));
                    }

                }
                else
                {
                    // A new user always gets the User role; with admin and agent both checked, the
                    // roles become User|Administrator|Agent. Options start from None.
                    var newRoleId = (int)UserRole.User;
                    var newOptionsId = (int)UserOptions.None;

                    if (admin)
                        newRoleId = newRoleId | (int)UserRole.Administrator;

                    if (agent)
                        newRoleId = newRoleId | (int)UserRole.Agent;

                    if (autoLock)
                        newOptionsId = newOptionsId | (int) UserOptions.AutoLock;

                    if (canChangePassword)
                        newOptionsId = newOptionsId | (int) UserOptions.CanChangePassword;

                    // No password hash is set here; the Password action sets one for Local and
                    // Internal users.
                    Container.DataService.UserAdd(new User
                    {
                        Name = model.Name,
                        LogonName = model.LogonName,
                        EmailAddress = model.EmailAddress,
                        Roles = (UserRole)newRoleId,
                        Enabled = model.Enabled,
                        Options = (UserOptions)newOptionsId,
                        Type = model.UserType
                    });
                }
            }

            return new RedirectResult(NavigateHelper.ToUserProfiles);
        }

        [AdminAuthorize]
        public ActionResult Password(int id)
        {
            ViewData["MenuItem"] = TabPage.UserProfiles.ToString();

            // Unlike Edit, the id is passed straight to the view model with no default-user
            // fallback.
            var vm = new UserViewModel(TimeZoneManager, Container.DataService.UsersGet(id));
            vm.ChangePasswordEnabled = vm.UserType == UserType.Internal || vm.UserType == UserType.Local;
            vm.CanSignOut = Container.UserAuthenticationService.IsFormsSignIn || vm.UserType == UserType.LDAP;

            vm.UserTypeList = vm.ID > 0
                ? UserViewModel.GetUserTypeList()
                : UserViewModel.GetUserTypeList(Container.UserAuthenticationService.GetSupporttedUserTypes());

            vm.CanSelectUserType = Container.UserAuthenticationService.CanSelectUserType;

            return PartialView(vm);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [AdminAuthorize]
        public ActionResult Password(UserViewModel model)
        {
            ViewData["MenuItem"] = TabPage.UserProfiles.ToString();

            // A reset needs a saved user and a non-empty password equal to its confirmation;
            // otherwise nothing changes and the action just redirects.
            if (model.ID > 0 && !string.IsNullOrEmpty(model.Password) && string.Equals(model.Password, model.ConfirmPassword))
            {
                var user = Container.DataService.UsersGet(model.ID);

                if (user != null)
                {
                    // Only Local and Internal accounts get a password hash here; users of other
                    // types are left untouched.
                    if (user.Type == UserType.Local || user.Type == UserType.Internal)
                    {
                        // Storing the new hash also clears the sign-in token and any lock.
                        // SignInChangePassword becomes 1 when a change at next login is requested,
                        // else 0.
                        user.SignInHash = Belverel.Console.Library.Crypto.HashPassword(model.Password);
                        user.SignInToken = null;
                        user.SignInChangePassword = !model.ChangePasswordOnLogin ? 0 : 1;

                        user.LockCount = 0;
                        user.LockUntil = null;
                        Container.DataService.UserUpdatePassword(user);
                    }
                }

            }

            return new RedirectResult(NavigateHelper.ToUserProfiles);
        }

        [HttpPost]
        [AdminAuthorize]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(int id, bool delete)
        {
            ViewData["MenuItem"] = TabPage.UserProfiles.ToString();

            // The delete flag must be true; without it the request only redirects.
            if (delete)
            {
                Container.DataService.UserDelete(id);
            }

            return new RedirectResult(NavigateHelper.ToUserProfiles);
        }
    }
}
