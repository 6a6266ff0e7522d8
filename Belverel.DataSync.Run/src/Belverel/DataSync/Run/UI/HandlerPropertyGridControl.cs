using System.ComponentModel;
using System.Windows.Forms;
using Belverel.DataSync.Run.Handlers;
using Belverel.DataSync.Run.Interfaces;

namespace Belverel.DataSync.Run.UI
{
    /// <summary>
    /// Step configuration panel that edits the handler's [HandlerProperty] settings in a property
    /// grid; the named step editors in UI.Controls are built on it.
    /// </summary>
    public class HandlerPropertyGridControl : StepHandlerControl
    {
        private readonly PropertyGrid grid;

        public HandlerPropertyGridControl(IStepHandler handler) : base(handler)
        {
            grid = new PropertyGrid
            {
                Dock = DockStyle.Fill,
                ToolbarVisible = false,
                BrowsableAttributes = new AttributeCollection(new HandlerPropertyAttribute()),
                SelectedObject = handler
            };
            Controls.Add(grid);
        }

        public override void SaveChanges(IStepHandler handler)
        {
            (handler as Handler)?.NotifyChanged();
        }
    }
}
