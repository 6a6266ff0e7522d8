/*
 * Plain holder for a user name, a domain and a password.
 */
using System;

namespace Belverel.Console.Library.Entities
{
    public class ProjectCredential
    {
        public string UserName { get; set; }
        public string Domain { get; set; }
        public string Password { get; set; }
    }
}
