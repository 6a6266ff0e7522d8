/*
 * Wraps a User for the account screens and passes most properties straight through to the entity.
 * The password entry fields, the change-password checkbox and the screen flags live only on the
 * view model and never reach the User. Read-only values report whether a password change is
 * pending, the last login in local time and whether the account is locked right now.
 * GetUserTypeList builds the drop-down of account types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Web.Library.ModelBinders;


namespace Belverel.Console.Web.Library.ViewModels
{
    [ModelBinder(typeof(TimezoneModelBinder<UserViewModel>))]
    public class UserViewModel
    {
        readonly User _User;

        readonly TimeZoneManager _TimeZoneManager;
        public int ID
        {
            get => _User.ID;
            set => _User.ID = value; 
        }

        [DisplayName("Name:")]
        [Required(ErrorMessage = "A User Name is required")]
        [StringLength(255)]
        public string Name
        {
            get => _User.Name;
            set => _User.Name = value;
        }

        [DisplayName("Logon Name:")]
        [Required(ErrorMessage = "A Logon Name is required")]
        [StringLength(255)]
        public string LogonName
        {
            get => _User.LogonName;
            set => _User.LogonName = value;
        }

        [EmailAddress]
        [DisplayName("Email Address:")]
        public string EmailAddress
        {
            get => _User.EmailAddress;
            set => _User.EmailAddress = value;
        }

        /// <summary>
        /// Password, ConfirmPassword and ChangePasswordOnLogin are kept only here; the object
        /// returned by ToUser does not contain them.
        /// </summary>
        [DisplayName("Password")]
        public string Password { get; set; }

        [DisplayName("Confirm Password")]
        public string ConfirmPassword { get; set; }

        [DisplayName("Change Password On Login")]
        public bool ChangePasswordOnLogin { get; set; }

        public string SignInToken
        {
            get => _User.SignInToken;
            set => _User.SignInToken = value; 
        }

        public string SignInHash
        {
            get => _User.SignInHash;
            set => _User.SignInHash = value; 
        }

        public int SignInChangePassword
        {
            get => _User.SignInChangePassword;
            set => _User.SignInChangePassword = value; 
        }

        public UserRole Roles
        {
            get => _User.Roles;
            set => _User.Roles = value; 
        }

        public bool Enabled
        {
            get => _User.Enabled;
            set => _User.Enabled = value; 
        }

        /// <summary>
        /// Any positive count means a change is pending; zero or a negative value means none.
        /// </summary>
        public bool MustChangePassword => SignInChangePassword > 0;

        /// <summary>
        /// A null TimeZoneManager yields null here instead of throwing.
        /// </summary>
        public DateTime? LastLoggedIn => _TimeZoneManager?.ToLocal(_User.LastLoggedIn);

        public bool ChangePasswordEnabled { get; set; }

        public bool CanSignOut { get; set; }

        public bool IsAccountLocked
        {
            get
            {
                // LockUntil is compared with UTC now, so it is treated as a UTC time. A null
                // LockUntil gives a null comparison, which is not greater than 0, so the account
                // counts as unlocked; once LockUntil passes, the lock ends without any write.
                var currentDateTime = DateTime.UtcNow;

                return _User.LockUntil?.CompareTo(currentDateTime) > 0;
            }
        }

        public UserOptions Options
        {
            get => _User.Options;
            set => _User.Options = value; 
        }

        [DisplayName("Type")]
        public UserType UserType
        {
            get => _User.Type;
            set => _User.Type = value; 
        }

        public SelectList UserTypeList { get; set; }
        public bool CanSelectUserType { get; set; }

        /// <summary>
        /// Returns the wrapped User itself, with any edits made through this view model.
        /// </summary>
        public User ToUser() => _User;

        public static UserViewModel NewUser(TimeZoneManager timeZoneManager) => new UserViewModel(timeZoneManager, new User());

        /// <summary>
        /// Starts with a fresh User, the same result as NewUser.
        /// </summary>
        public UserViewModel(TimeZoneManager timeZoneManager)
        {
            _TimeZoneManager = timeZoneManager;
            _User = new User();
        }

        public UserViewModel(TimeZoneManager timeZoneManager, User user)
        {
            _User = user;
            _TimeZoneManager = timeZoneManager;
        }

        /// <summary>
        /// Each type value maps to a fixed numeric option value; types not listed in the switch get
        /// no entry.
        /// </summary>
        /// <summary>
        /// Every user type.
        /// </summary>
        public static SelectList GetUserTypeList() => GetUserTypeList(Enum.GetValues(typeof(UserType)).Cast<UserType>().Distinct());

        /// <summary>
        /// Entries follow the order of userTypes, and a repeated type gives a repeated entry; the
        /// parameterless overload applies Distinct first.
        /// </summary>
        public static SelectList GetUserTypeList(IEnumerable<UserType> userTypes)
        {
            var items = new List<SelectListItem>();

            foreach (var userType in userTypes)
            {
                // Option values are fixed strings written here and are not taken from the enum's
                // own numeric value.
                switch (userType)
                {
                    // User Account Types
                    case UserType.BasicIdentity:
                        items.Add(new SelectListItem { Text = "Internal Identity", Value = "0" });
                        break;
                    case UserType.AzureAdIdentity:
                        items.Add(new SelectListItem { Text = "AzureAD Identity", Value = "2" });
                        break;
                    case UserType.ApiUser:
                        items.Add(new SelectListItem { Text = "API User", Value = "3" });
                        break;
                    case UserType.WindowsIdentity:
                        items.Add(new SelectListItem { Text = "Windows User", Value = "4" });
                        break;
                }
            }

            // Value and Text name the SelectListItem properties used for each option's value and
            // label; no item is preselected.
            return new SelectList(items, "Value", "Text");
        }
    }
}
