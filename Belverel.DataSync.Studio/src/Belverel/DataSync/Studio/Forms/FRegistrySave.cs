using System;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio
{
    /// <summary>
    /// Asks for the name and description under which a connection is saved to the connection library.
    /// </summary>
    internal class FRegistrySave : DialogBase
    {
        private readonly TextBox textTitle;
        private readonly TextBox textDescription;

        public FRegistrySave(Type providerType) : base("Save Connection to Library", 440)
        {
            textTitle = AddRow("Name:", new TextBox());
            textDescription = AddRow("Description:", new TextBox { Multiline = true }, 60);
            textTitle.Text = providerType != null ? providerType.Name : string.Empty;
        }

        public string Title => textTitle.Text.Trim();

        public string Description => textDescription.Text;

        protected override string GetValidationError()
        {
            if (Title.Length == 0)
                return "Enter a name for the connection.";
            if (Title.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
                return "The name cannot contain characters that are not allowed in a file name.";
            return null;
        }
    }
}
