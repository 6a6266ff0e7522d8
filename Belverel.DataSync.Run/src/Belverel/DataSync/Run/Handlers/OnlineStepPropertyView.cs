/*
 * Exposes an online step's settings to a property grid, passing each read and write straight to
 * the OnlineStepHandler given at construction. The common step fields come from
 * ProjectPropertyView.
 */
using System.ComponentModel;
using System.Drawing.Design;

namespace Belverel.DataSync.Run.Handlers
{
    public class OnlineStepPropertyView : ProjectPropertyView
    {
        /// <summary>
        /// This is the same object handed to the base view, so the base and online properties edit
        /// one handler.
        /// </summary>
        private readonly OnlineStepHandler _handler;

        public OnlineStepPropertyView(OnlineStepHandler handler)
            : base(handler)
        {
            _handler = handler;
        }

        [Description("Belverel Online Workstream Url")]
        [Category("Configuration")]
        public string WorkstreamUrl
        {
            get { return _handler.WorkstreamUrl; }
            set
            {
                _handler.WorkstreamUrl = value; 
                // Each setter in this class stores the value and then calls NotifyChanged, which
                // the base view's setters do not.
                _handler.NotifyChanged();
            }
        }

        [Category("Configuration")]
        [Description("Belverel Online Project Name")]
        public string ProjectName
        {
            get { return _handler.ProjectName; }
            set
            {
                _handler.ProjectName = value;
                _handler.NotifyChanged();
            }
        }

        [Description("Belverel Online Project Context Value")]
        [Category("Configuration")]
        public string Context
        {
            get { return _handler.Context; }
            set
            {
                _handler.Context = value;
                _handler.NotifyChanged();
            }
        }

        /// <summary>
        /// Edited through UsernameEditor rather than plain text entry.
        /// </summary>
        [Description("Username")]
        [Editor(typeof(UsernameEditor), typeof(UITypeEditor))]
        [Category("Configuration")]
        public string Username
        {
            get { return _handler.Username; }
            set
            {
                _handler.Username = value;
                _handler.NotifyChanged();
            }
        }

        /// <summary>
        /// Hidden from the grid, yet its setter still notifies the handler.
        /// </summary>
        [Browsable(false)]
        public string Password
        {
            get { return _handler.Password; }
            set
            {
                _handler.Password = value;
                _handler.NotifyChanged();
            }
        }
    }
}
