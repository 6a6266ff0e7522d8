// Stand-in for Crownwood.DotNetMagic.Controls.WizardControl and WizardPage of the commercial
// DotNetMagic library (not served by any registry). A real page-by-page wizard on WinForms: a
// header panel (title, page subtitle, picture), the current page's control, and a trailer panel
// with Back / Next / Finish / Cancel buttons; leaving and entering pages raise events, and Next
// can be cancelled.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Crownwood.DotNetMagic.Controls
{
    public class WizardPage : TabPage
    {
        private string _subTitle = string.Empty;

        public WizardPage() { }

        public string SubTitle
        {
            get { return _subTitle; }
            set { _subTitle = value ?? string.Empty; }
        }
    }

    public delegate void WizardPageHandler(WizardPage wp, WizardControl wc);

    public class WizardControl : UserControl
    {
        private readonly WizardPageCollection _pages;
        private readonly Panel _headerPanel;
        private readonly Panel _trailerPanel;
        private readonly Panel _body;
        private readonly PictureBox _picture;
        private readonly Label _titleLabel;
        private readonly Label _subTitleLabel;
        private readonly Button _backButton;
        private readonly Button _nextButton;
        private readonly Button _finishButton;
        private readonly Button _cancelButton;
        private int _selectedIndex = -1;
        private string _title = string.Empty;
        private string _captionTitle = string.Empty;
        private bool _showSteps;

        public event WizardPageHandler WizardPageEnter;
        public event WizardPageHandler WizardPageLeave;
        public event CancelEventHandler NextClick;
        public event CancelEventHandler BackClick;
        public event EventHandler FinishClick;
        public event EventHandler CancelClick;
        public event EventHandler WizardCaptionTitleChanged;

        public WizardControl()
        {
            _pages = new WizardPageCollection(this);

            _headerPanel = new Panel();
            _headerPanel.Dock = DockStyle.Top;
            _headerPanel.Height = 64;
            _headerPanel.BackColor = SystemColors.Window;
            _picture = new PictureBox();
            _picture.Dock = DockStyle.Right;
            _picture.Width = 64;
            _picture.SizeMode = PictureBoxSizeMode.CenterImage;
            _titleLabel = new Label();
            _titleLabel.Dock = DockStyle.Top;
            _titleLabel.Height = 24;
            _titleLabel.Font = new Font(Font, FontStyle.Bold);
            _subTitleLabel = new Label();
            _subTitleLabel.Dock = DockStyle.Fill;
            _subTitleLabel.Padding = new Padding(16, 0, 0, 0);
            _headerPanel.Controls.Add(_subTitleLabel);
            _headerPanel.Controls.Add(_titleLabel);
            _headerPanel.Controls.Add(_picture);

            _trailerPanel = new Panel();
            _trailerPanel.Dock = DockStyle.Bottom;
            _trailerPanel.Height = 44;
            _backButton = NewButton("< &Back");
            _nextButton = NewButton("&Next >");
            _finishButton = NewButton("&Finish");
            _cancelButton = NewButton("Cancel");
            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Fill;
            buttons.FlowDirection = FlowDirection.RightToLeft;
            buttons.Padding = new Padding(4, 8, 4, 4);
            buttons.Controls.Add(_cancelButton);
            buttons.Controls.Add(_finishButton);
            buttons.Controls.Add(_nextButton);
            buttons.Controls.Add(_backButton);
            _trailerPanel.Controls.Add(buttons);

            _backButton.Click += delegate { Back(); };
            _nextButton.Click += delegate { Next(); };
            _finishButton.Click += delegate { EventHandler h = FinishClick; if (h != null) h(this, EventArgs.Empty); };
            _cancelButton.Click += delegate { EventHandler h = CancelClick; if (h != null) h(this, EventArgs.Empty); };

            _body = new Panel();
            _body.Dock = DockStyle.Fill;
            Controls.Add(_body);
            Controls.Add(_trailerPanel);
            Controls.Add(_headerPanel);
            UpdateState();
        }

        private static Button NewButton(string text)
        {
            Button b = new Button();
            b.Text = text;
            b.Width = 80;
            return b;
        }

        public WizardPageCollection WizardPages { get { return _pages; } }

        public Panel HeaderPanel { get { return _headerPanel; } }
        public Panel TrailerPanel { get { return _trailerPanel; } }
        public Button BackButton { get { return _backButton; } }
        public Button NextButton { get { return _nextButton; } }
        public Button FinishButton { get { return _finishButton; } }
        public Button CancelButton { get { return _cancelButton; } }

        public Image Picture
        {
            get { return _picture.Image; }
            set { _picture.Image = value; }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value ?? string.Empty; _titleLabel.Text = _title; UpdateCaption(); }
        }

        /// <summary>With steps shown, the caption reads "Title - Step n of m".</summary>
        internal bool ShowSteps
        {
            get { return _showSteps; }
            set { _showSteps = value; UpdateCaption(); }
        }

        public string CaptionTitle { get { return _captionTitle; } }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set { MoveTo(value); }
        }

        public WizardPage SelectedPage
        {
            get { return _selectedIndex >= 0 && _selectedIndex < _pages.Count ? _pages[_selectedIndex] : null; }
        }

        protected virtual void OnWizardPageEnter(WizardPage wp)
        {
            WizardPageHandler h = WizardPageEnter;
            if (h != null) h(wp, this);
        }

        protected virtual void OnWizardPageLeave(WizardPage wp)
        {
            WizardPageHandler h = WizardPageLeave;
            if (h != null) h(wp, this);
        }

        private void Next()
        {
            CancelEventArgs e = new CancelEventArgs();
            CancelEventHandler h = NextClick;
            if (h != null) h(this, e);
            // Steps on from wherever the handler left the wizard (it may have moved it itself).
            if (!e.Cancel && _selectedIndex + 1 < _pages.Count)
                MoveTo(_selectedIndex + 1);
        }

        private void Back()
        {
            CancelEventArgs e = new CancelEventArgs();
            CancelEventHandler h = BackClick;
            if (h != null) h(this, e);
            if (!e.Cancel && _selectedIndex > 0)
                MoveTo(_selectedIndex - 1);
        }

        private void MoveTo(int index)
        {
            if (index < -1 || index >= _pages.Count || index == _selectedIndex && SelectedPage != null && SelectedPage.ShownControl.Parent == _body)
                return;
            WizardPage old = SelectedPage;
            if (old != null)
            {
                OnWizardPageLeave(old);
                _body.Controls.Remove(old.ShownControl);
            }
            _selectedIndex = index;
            WizardPage page = SelectedPage;
            if (page != null)
            {
                Control c = page.ShownControl;
                c.Dock = DockStyle.Fill;
                c.Visible = true;
                _body.Controls.Add(c);
                _subTitleLabel.Text = page.SubTitle;
            }
            UpdateState();
            if (page != null) OnWizardPageEnter(page);
        }

        internal void PagesChanged()
        {
            if (_selectedIndex >= _pages.Count || _selectedIndex < 0 && _pages.Count > 0)
            {
                _body.Controls.Clear();
                _selectedIndex = -1;
                if (_pages.Count > 0) MoveTo(0);
            }
            UpdateState();
        }

        private void UpdateState()
        {
            _backButton.Enabled = _selectedIndex > 0;
            _nextButton.Enabled = _selectedIndex >= 0 && _selectedIndex + 1 < _pages.Count;
            UpdateCaption();
        }

        private void UpdateCaption()
        {
            string caption = _title;
            if (_showSteps && _selectedIndex >= 0)
                caption = string.Format("{0} - Step {1} of {2}", _title, _selectedIndex + 1, _pages.Count);
            if (caption != _captionTitle)
            {
                _captionTitle = caption;
                EventHandler h = WizardCaptionTitleChanged;
                if (h != null) h(this, EventArgs.Empty);
            }
        }

        public class WizardPageCollection : IEnumerable
        {
            private readonly List<WizardPage> _list = new List<WizardPage>();
            private readonly WizardControl _owner;

            internal WizardPageCollection(WizardControl owner) { _owner = owner; }

            public int Count { get { return _list.Count; } }

            public WizardPage this[int index] { get { return _list[index]; } }

            public WizardPage Add(WizardPage page)
            {
                _list.Add(page);
                _owner.PagesChanged();
                return page;
            }

            public void AddRange(WizardPage[] pages)
            {
                _list.AddRange(pages);
                _owner.PagesChanged();
            }

            public void Remove(WizardPage page)
            {
                _list.Remove(page);
                _owner.PagesChanged();
            }

            public void Clear()
            {
                _list.Clear();
                _owner.PagesChanged();
            }

            public int IndexOf(WizardPage page) { return _list.IndexOf(page); }

            public IEnumerator GetEnumerator() { return _list.GetEnumerator(); }
        }
    }
}
