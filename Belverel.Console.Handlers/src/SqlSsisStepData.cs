using Belverel.Console.Library.Designer;

namespace Belverel.Console.Handlers
{
    /// <summary>
    /// Settings for running a package with DTEXEC: where to copy the package, its name, the
    /// uploaded package, and the command line to run.
    /// </summary>
    public class SqlSsisStepData
    {
        /// <summary>
        /// Gets or sets the package source path.
        /// </summary>
        [Designer(ControlType = DesignerControlType.TextBox, Description = "Path to Copy SSIS Package", RequiredField = true)]
        public string PackagePath { get; set; }
        /// <summary>
        /// Gets or sets the package name.
        /// </summary>
        [Designer(ControlType = DesignerControlType.TextBox, Description = "Name of SSIS Package", RequiredField = true)]
        public string PackageName { get; set; }
        /// <summary>
        /// Gets or sets the SSIS Package.
        /// </summary>
        [Designer(ControlType = DesignerControlType.FileUpload, Description = "SSIS Project", RequiredField = false, Extension = "dtsx", ContentType = "text/xml")]
        public string Package { get; set; }
        /// <summary>
        /// Gets or sets the DTEXEC tool path.
        /// </summary>
        [Designer(ControlType = DesignerControlType.TextBox, Description = "Path to DTEXEC", RequiredField = true)]
        public string DTExecPath { get; set; }
        /// <summary>
        /// Gets or sets the DTEXEC Arguments.
        /// </summary>
        [Designer(ControlType = DesignerControlType.TextBox, Description = "DTEXEC Arguments", RequiredField = true)]
        public string DTExecArguments { get; set; }
        /// <summary>
        /// Gets or sets time to wait before timing out the startup
        /// </summary>
        [Designer(ControlType = DesignerControlType.TextBox, Description = "Timeout")]
        public string Timeout { get; set; }

        public SqlSsisStepData()
        {
            // "00:00:00" is written in TimeSpan form and means a zero timeout until it is changed.
            Timeout = "00:00:00";
            DTExecPath = "{{DTExecPath}}";
            // By default the arguments combine the PackagePath and PackageName tokens into a
            // single quoted /FILE path, for example "C:\pk\load.dtsx" when PackagePath is C:\pk
            // and PackageName is load.dtsx.
            DTExecArguments = "/FILE \"{{PackagePath}}\\{{PackageName}}\" /CONSOLE";
        }
    }
}
