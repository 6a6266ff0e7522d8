/*
 * Describes one entity: its address, name and type, its properties keyed by name, and a list of
 * key names.
 */
using System;
using System.Collections.Generic;

namespace Belverel.DataSync.Providers.OData
{
    public class ODataEntity
    {
        public Uri Uri { get; set; }

        public string Name { get; set; }

        public string EntityType { get; set; }

        /// <summary>
        /// Neither collection has a setter, so callers fill these same instances in place.
        /// </summary>
        public Dictionary<string, ODataEntityProperty> Properties
        {
            get { return _Properties; }
        }

        public IList<string> Keys
        {
            get { return _Keys; }
        }

        private readonly Dictionary<string, ODataEntityProperty> _Properties = new Dictionary<string, ODataEntityProperty>();
        private readonly List<string> _Keys = new List<string>();
    }

}
