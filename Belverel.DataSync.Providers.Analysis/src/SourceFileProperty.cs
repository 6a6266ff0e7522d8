/*
 * Grid-editable wrapper for one source file path, filled by PathTypeEditor and parsed from a
 * ';'-separated config string.
 */
using System.ComponentModel;
using System.Drawing.Design;
using Belverel.DataSync.Providers.Analysis.TypeEditors;

namespace Belverel.DataSync.Providers.Analysis
{
    public class SourceFileProperty
    {
        [Description("Path to Source File")]
        [Category("Property")]
        [Editor(typeof(PathTypeEditor), typeof(UITypeEditor))]
        public string FileName { get; set; }

        public SourceFileProperty()
        {
            FileName = string.Empty;
        }

        /// <summary>
        /// Parses through FromConfigValue and copies its FileName, so both entry points follow the
        /// same token rule.
        /// </summary>
        public SourceFileProperty(string value)
        {
            var prop = SourceFileProperty.FromConfigValue(value);
            this.FileName = prop.FileName;
        }

        /// <summary>
        /// Takes the first ';'-separated token as the path: "a.dsprj;x" gives "a.dsprj", and an
        /// empty string gives an empty path.
        /// </summary>
        public static SourceFileProperty FromConfigValue(string value)
        {
            var sourceFile = new SourceFileProperty();
            var tok = value.Split(new char[] { ';' });
            for (int n = 0; n < tok.Length; n++)
            {
                switch (n)
                {
                    case 0:
                        sourceFile.FileName = tok[n];
                        break;
                }
            }

            return sourceFile;
        }
    }
}
