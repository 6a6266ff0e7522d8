/*
 * Holds a name plus a string-to-string configuration map whose keys compare case-insensitively by
 * ordinal rules. Assigning Config replaces the map, and the replacement keeps whatever comparer it
 * was built with.
 */
using System;
using System.Collections.Generic;

namespace Belverel.DataSync.Engine
{
    public class LFROM
    {
        string _name ;
        Dictionary<string, string> _config = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public LFROM()
        {
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public Dictionary<string, string> Config
        {
            get { return _config; }
            set { _config = value; }
        }
    }
}
