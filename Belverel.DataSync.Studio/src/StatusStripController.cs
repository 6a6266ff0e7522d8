/*
 * Wraps a StatusStrip and raises an item-click event to subscribers added through AddItemClicked.
 * Subclasses use the protected members. ApplyScaleFactor resets the strip for a new scale,
 * OpenImageStream loads images at the strip's DPI, and RaiseItemClicked reports clicks on items
 * that carry a Tag.
 */
using System;
using System.IO;
using System.Windows.Forms;

internal class StatusStripController
{
    private EventHandler<StatusStripController.ItemClickEventArgs> _itemClicked;
    private StatusStrip _statusStrip;

    public StatusStripController(StatusStrip statusStrip)
    {
        SetStatusStrip(statusStrip);
    }

    public void AddItemClicked(EventHandler<ItemClickEventArgs> handler)
    {
        _itemClicked += handler;
    }

    public void RemoveItemClicked(EventHandler<ItemClickEventArgs> handler)
    {
        _itemClicked -= handler;
    }

    public StatusStrip GetStatusStrip()
    {
        return _statusStrip;
    }

    private void SetStatusStrip(StatusStrip statusStrip)
    {
        _statusStrip = statusStrip;
    }

    public virtual void ApplyScaleFactor(float scale)
    {
        // Sets the height from a base of 22 scaled by the factor, then removes all items, so
        // overrides that call this must add their items afterwards.
        GetStatusStrip().Height = DpiScaler.ScaleInt(22, scale);
        GetStatusStrip().Items.Clear();
    }

    protected Stream OpenImageStream(string name)
    {
        return ImageListLoader.OpenImageStream(name, GetStatusStrip().DeviceDpi);
    }

    protected void RaiseItemClicked(ToolStripItem item)
    {
        // Items without a Tag are ignored. A non-string Tag still raises the event, but the as
        // cast delivers it as a null ItemTag.
        if (item?.Tag != null)
        {
            // Copying the delegate first means a handler removed between the check and the call
            // cannot cause a call through null.
            var handler = _itemClicked;
            if (handler == null)
            {
                return;
            }

            var args = new ItemClickEventArgs();
            args.SetItem(item);
            args.SetItemTag(item.Tag as string);
            handler(this, args);
        }
    }

    public sealed class ItemClickEventArgs : EventArgs
    {
        private ToolStripItem _item;
        private string _itemTag;

        public ToolStripItem GetItem()
        {
            return _item;
        }

        public void SetItem(ToolStripItem item)
        {
            _item = item;
        }

        public string GetItemTag()
        {
            return _itemTag;
        }

        public void SetItemTag(string tag)
        {
            _itemTag = tag;
        }
    }
}
