namespace ASP
{
    using Belverel.Console.Web;

    /// <summary>
    /// Global Application class
    /// </summary>
    public class global_asax : Global
    {
        #region Static Fields

        /// <summary>
        /// Static, so it is shared by every instance in the app domain; ASP.NET creates several
        /// application instances, and only the first constructor call finds it false.
        /// </summary>
        private static bool __initialized;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the global_asax class.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global_asax()
        {
            if ((global_asax.__initialized == false))
            {
                global_asax.__initialized = true;
            }
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// Gets the Profile
        /// </summary>
        protected global::System.Web.Profile.DefaultProfile Profile
        {
            // The cast throws an InvalidCastException if the configured profile type is not
            // DefaultProfile or derived from it.
            get { return ((global::System.Web.Profile.DefaultProfile)(this.Context.Profile)); }
        }

        #endregion
    }
}
