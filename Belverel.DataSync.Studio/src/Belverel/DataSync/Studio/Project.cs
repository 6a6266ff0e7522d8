/*
 * Holds the settings and data connections of one synchronisation project, with a single shared
 * instance available through Current. Almost every member is a plain stored value with no checks
 * and no side effects. The constructor does two things: it turns IgnoreInvalidXmlChars off, and it
 * applies an initial certificate-validation mode. Before the constructor body runs, field
 * initialisation obtains a token store service from the factory.
 */
using System;
using System.Collections.Generic;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.TokenStore;
using Belverel.Licensing;

namespace Belverel.DataSync.Studio
{
    internal class Project
    {
        #region Private Fields
        /// <summary>
        /// Backing store for Current. It stays null until Current is first read, and after that the
        /// same instance is returned every time.
        /// </summary>
        private static Project _current;
        private SynchronisationOption _syncOption;
        private SynchronisationProjectExecutionMode _executionMode;
        /// <summary>
        /// SyncFailOnError, IgnoreWhiteSpace and IgnoreCase start as true for a new project. The
        /// other flags and enum settings start at their type defaults: false, or the zero enum
        /// value.
        /// </summary>
        private bool _syncFailOnError = true;
        private bool _ignoreWhiteSpace = true;
        private bool _ignoreCase = true;
        private ChangeSetMode _changeSetMode;
        private bool _overrideSSLCheck;
        private bool _EmptyStringAndNullAreEqual;
        private DuplicateKeyMode _DuplicateKeyMode;

        #endregion

        // Constructor
        public Project()
        {
            // Clear the ignore XML Invalid Chars setting as it defaults to false, we only want it to be used as a safety
            // net per Synchronise call in the development environment
            IgnoreInvalidXmlChars = false;

            // Set the Initial SSL Check Mode
            CertificateValidation.SetCertificateMode(OverrideSSLCheck);
        }

        #region Static Members

        public static Project Current
        {
            // The null-coalescing assignment builds the project only on the first read and returns
            // the stored instance on every later read.
            get { return _current ?? (_current = new Project()); }
        }

        #endregion

        #region Public Autoproperties

        public Guid InstanceID { get; set; }

        public bool IgnoreInvalidXmlChars { get; set; }

        public SynchronisationOption SyncOption
        {
            get { return _syncOption; }
            set { _syncOption = value; }
        }

        public SynchronisationProjectExecutionMode ExecutionMode
        {
            get { return _executionMode; }
            set { _executionMode = value; }
        }

        public bool SyncFailOnError
        {
            get { return _syncFailOnError; }
            set { _syncFailOnError = value; }
        }

        public string Source { get; set; }

        public string FileName { get; set; }

        public string Version { get; set; }

        public string ProjectName { get; set; }

        public bool IgnoreWhiteSpace
        {
            get { return _ignoreWhiteSpace; }
            set { _ignoreWhiteSpace = value; }
        }

        public bool IgnoreCase
        {
            get { return _ignoreCase; }
            set { _ignoreCase = value; }
        }

        /// <summary>
        /// The setter only stores the flag and does not call CertificateValidation. The constructor
        /// therefore always passes false, the field's default at that point.
        /// </summary>
        public bool OverrideSSLCheck
        {
            get { return _overrideSSLCheck; }
            set { _overrideSSLCheck = value; }
        }

        public bool EmptyStringAndNullAreEqual
        {
            get { return _EmptyStringAndNullAreEqual; }
            set { _EmptyStringAndNullAreEqual = value; }
        }

        public DuplicateKeyMode DuplicateKeyMode
        {
            get { return _DuplicateKeyMode; }
            set { _DuplicateKeyMode = value; }
        }

        /// <summary>
        /// The factory is called once per constructed Project, during field initialisation before
        /// the constructor body. A caller may replace the service afterwards.
        /// </summary>
        public ITokenStoreService TokenStoreService { get; set; } = TokenStoreServiceFactory.GetService();

        public ChangeSetMode ChangeSetMode
        {
            get { return _changeSetMode; }
            set { _changeSetMode = value; }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Every property in this region has no initialiser, so it starts null and holds only what
        /// callers assign.
        /// </summary>
        public IDataSourceReader SourceData { get; set; }

        public IDataSourceReader DestData { get; set; }

        public string SourceTransform { get; set; }

        public ICollection<DataLookup> Lookups { get; set; }

        public ICollection<DataCalculatedColumn> CalculatedColumns { get; set; }

        public List<ProjectProperty> Properties { get; set; }

        public ICollection<string> Assembiles { get; set; }

        public string AutomationSource { get; set; }

        public IDataSourceRegistryProvider ConnectionRegistry { get; set; }

        public string ConnectionLibrary { get; set; }

        public IValueStoreService ValueStoreService { get; set; }

        public StdEditionLicense License { get; set; }

        public IDataSourceSecurityService SecurityService { get; set; }

        #endregion
    }
}
