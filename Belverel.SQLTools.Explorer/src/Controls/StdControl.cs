using System;
using System.Windows.Forms;

namespace Belverel.SQLTools.Controls
{
    /// <summary>
    /// Base of the windows shown as tabs in the main area: a short name for the tab, a full name
    /// that identifies the window, and Close, which removes its tab.
    /// </summary>
    public class StdControl : UserControl
    {
        private readonly Guid _id = Guid.NewGuid();
        private string _shortName = string.Empty;
        private string _fullName = string.Empty;

        public StdControl()
        {
        }

        /// <summary>
        /// The short name shown on the tab is the last part of the full name, e.g. "Orders" for
        /// "Sales.dbo.Orders".
        /// </summary>
        public StdControl(string fullName)
        {
            FullName = fullName;
            string name = fullName ?? string.Empty;
            int dot = name.LastIndexOf('.');
            ShortName = dot >= 0 && dot < name.Length - 1 ? name.Substring(dot + 1) : name;
        }

        public Guid ID
        {
            get { return _id; }
        }

        public string ShortName
        {
            get { return _shortName; }
            set { _shortName = value; }
        }

        public string FullName
        {
            get { return _fullName; }
            set { _fullName = value; }
        }

        /// <summary>Reloads what the window shows.</summary>
        public virtual void RefreshData()
        {
        }

        /// <summary>Removes the window's tab page, or the window itself when it has no page.</summary>
        public virtual void Close()
        {
            Crownwood.DotNetMagic.Controls.TabControl tabControl = Parent as Crownwood.DotNetMagic.Controls.TabControl;
            if (tabControl != null)
            {
                foreach (Crownwood.DotNetMagic.Controls.TabPage page in tabControl.TabPages)
                {
                    if (page.Control == this)
                    {
                        tabControl.TabPages.Remove(page);
                        break;
                    }
                }
            }
            if (Parent != null)
                Parent.Controls.Remove(this);
            Dispose();
        }
    }
}
