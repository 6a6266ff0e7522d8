/*
 * Returns the two known property names in sorted order, in a new list on every call.
 */
using System;
using System.Collections.Generic;

namespace Belverel.BDC.Common
{
    public class PropertyNameList
    {
        public List<string> GetPropertyNames()
        {
            List<string> names = new List<string>();
            
            names.Add("RdbCommandType");
            names.Add("RdbCommandText");
            
            names.Sort();
            
            return names;
        }
    }
}
