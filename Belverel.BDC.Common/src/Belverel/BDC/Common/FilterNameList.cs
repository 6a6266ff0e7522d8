/*
 * Supplies the fixed filter names, sorted with the default string comparison. A new list is built
 * on each call, so callers can change it freely.
 */
using System;
using System.Collections.Generic;

namespace Belverel.BDC.Common
{
    public class FilterNameList
    {
        public List<string> GetFilterNames()
        {
            List<string> names = new List<string>();
            
            names.Add("Limit");
            names.Add("Comparison");
            names.Add("Wildcard");
            names.Add("UserContext");
            names.Add("Username");
            names.Add("Password");
            names.Add("LastId");
            names.Add("SsoTicket");
            names.Add("UserProfile");

            
            names.Sort();
            
            return names;
        }
    }
}
