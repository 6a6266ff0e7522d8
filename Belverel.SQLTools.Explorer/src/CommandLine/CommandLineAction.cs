/*
 * Holds the parsed arguments for an action whose Execute does nothing unless a subclass overrides
 * it.
 */
namespace Belverel.SQLTools.CommandLine
{
    class CommandLineAction
    {
        private Arguments _arguments;
        public Arguments Arguments { get { return _arguments; } set { _arguments = value; } }
        
        public virtual void Execute()
        { }
 
        /// <summary>
        /// Tries each key in order and returns the first non-null value, or null if no key is set.
        /// </summary>
        public string GetArgument(params string[] s)
        {
            foreach (string g in s)
                if (this.Arguments[g] != null)
                    return this.Arguments[g];
            return null;
        }
    }
}
