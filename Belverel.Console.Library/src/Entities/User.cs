/*
 * Serializable user account holding the name, logon name and email, the sign-in token and hash,
 * the change-password and lock fields, the last login time, roles, options, user type and an
 * enabled flag.
 */
using System;

namespace Belverel.Console.Library.Entities
{
    [Serializable]
    public class User
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public string LogonName { get; set; }

        public string EmailAddress { get; set; }

        public string SignInToken { get; set; }

        public string SignInHash { get; set; }

        public int SignInChangePassword { get; set; }

        public int LockCount { get; set; }

        /// <summary>
        /// Nullable, so an account can have no lock end time.
        /// </summary>
        public DateTime? LockUntil { get; set; }

        public DateTime? LastLoggedIn { get; set; }

        public UserRole Roles { get; set; }

        public UserOptions Options { get; set; }

        public UserType Type { get; set; }

        public bool Enabled { get; set; }
    }
}
