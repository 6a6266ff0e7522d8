using System.Collections.Generic;
using System.ComponentModel;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Studio
{
    /// <summary>
    /// The project settings the File > Properties dialog edits (shown in a property grid).
    /// </summary>
    internal class ProjectProperties
    {
        [Category("Compare"), Description("Compare text without regard to case.")]
        public bool IgnoreCase { get; set; }

        [Category("Compare"), Description("Ignore leading and trailing white space when comparing text.")]
        public bool IgnoreWhiteSpace { get; set; }

        [Category("Compare"), Description("Remove characters that are not valid in XML before comparing.")]
        public bool IgnoreInvalidXmlChars { get; set; }

        [Category("Compare"), Description("Treat an empty string and a null value as equal.")]
        public bool EmptyStringAndNullAreEqual { get; set; }

        [Category("Compare"), Description("What to do with duplicate keys.")]
        public DuplicateKeyMode DuplicateKeyMode { get; set; }

        [Category("Synchronisation"), Description("Synchronisation mode.")]
        public SynchronisationOption SyncOption { get; set; }

        [Category("Synchronisation"), Description("Stop the synchronisation at the first error.")]
        public bool SyncFailOnError { get; set; }

        [Category("Connection"), Description("Accept any SSL certificate.")]
        public bool OverrideSSLCheck { get; set; }

        [Category("Project"), Description("Name/value properties the project's providers and code can read.")]
        public List<ProjectProperty> Properties { get; set; }

        [Category("Project"), Description("Assemblies the project's dynamic code references.")]
        [Editor("System.Windows.Forms.Design.StringCollectionEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
        public List<string> Assembiles { get; set; }
    }
}
