/*
 * A single shared holder for user and system mapping rules. Both collections start empty and can
 * be replaced through their public setters.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Belverel.DataSync.Studio
{
    internal class MappingRulesDatabase
    {
        private static readonly MappingRulesDatabase _instance = new MappingRulesDatabase();

        public static MappingRulesDatabase Current
        {
            get
            {
                return _instance;
            }
        }

        public ICollection<MappingRule> UserRules { get; set; }
        public ICollection<MappingRule> SystemRules { get; set; }

        /// <summary>
        /// The private constructor means Current is the only instance.
        /// </summary>
        private MappingRulesDatabase()
        {
            UserRules = new Collection<MappingRule>();
            SystemRules = new Collection<MappingRule>();
        }
    }
}
