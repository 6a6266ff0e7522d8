// Stand-in for Crownwood.DotNetMagic.Controls.TabPage of the commercial DotNetMagic library (not
// served by any registry). As in the original, a page that names a Control is shown by placing
// that control itself inside the owning TabControl (so the control's Parent is the TabControl);
// a page without one shows itself.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Crownwood.DotNetMagic.Controls
{
    public class TabPage : Panel
    {
        private string _title = string.Empty;
        private string _toolTip = string.Empty;
        private Control _control;
        private ImageList _imageList;
        private int _imageIndex = -1;
        internal TabControl Owner;

        public TabPage() { }

        public TabPage(string title, Control control)
        {
            _title = title ?? string.Empty;
            _control = control;
            Text = _title;
        }

        public TabPage(string title, Control control, ImageList imageList, int imageIndex)
            : this(title, control)
        {
            _imageList = imageList;
            _imageIndex = imageIndex;
        }

        /// <summary>The control shown for this page (null: the page itself is shown).</summary>
        public Control Control
        {
            get { return _control; }
            set
            {
                if (_control == value) return;
                TabControl owner = Owner;
                int ix = owner != null ? owner.TabPages.IndexOf(this) : -1;
                if (ix >= 0) owner.TabPages.RemoveAt(ix);
                _control = value;
                if (ix >= 0) owner.TabPages.Insert(ix, this);
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value ?? string.Empty;
                Text = _title;
                if (Owner != null) Owner.RefreshHeader(this);
            }
        }

        public string ToolTip
        {
            get { return _toolTip; }
            set
            {
                _toolTip = value ?? string.Empty;
                if (Owner != null) Owner.RefreshHeader(this);
            }
        }

        public ImageList ImageList
        {
            get { return _imageList; }
            set { _imageList = value; if (Owner != null) Owner.RefreshHeader(this); }
        }

        public int ImageIndex
        {
            get { return _imageIndex; }
            set { _imageIndex = value; if (Owner != null) Owner.RefreshHeader(this); }
        }

        /// <summary>True while this page is the selected page of its TabControl.</summary>
        public bool Selected
        {
            get { return Owner != null && Owner.SelectedTab == this; }
            set { if (value && Owner != null) Owner.SelectedTab = this; }
        }

        /// <summary>What the owning TabControl actually hosts for this page.</summary>
        internal Control ShownControl
        {
            get { return _control ?? this; }
        }

        internal Image HeaderImage
        {
            get
            {
                ImageList list = _imageList ?? (Owner != null ? Owner.ImageList : null);
                if (list != null && _imageIndex >= 0 && _imageIndex < list.Images.Count)
                    return list.Images[_imageIndex];
                return null;
            }
        }
    }
}
