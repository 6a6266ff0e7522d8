/*
 * A user's role names and locale. Roles is not initialised and starts as null.
 */
using System.Collections.Generic;

namespace Belverel.Console.Library.Entities
{
    public class UserIdentityInfo
    {
        public List<string> Roles { get; set; }
        public string Locale { get; set; }
    }
}
