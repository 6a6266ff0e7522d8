/*
 * Opens a context menu at a point on a control. It silently does nothing unless the menu has items
 * and is closed, and the control is focused, visible, enabled, has a handle and sits on the active
 * form.
 */
using System.Drawing;
using System.Windows.Forms;

internal static class ContextMenuExtensions
{
  public static void ShowContextMenuAt(this ContextMenuStrip menu, Control control, Point location)
  {
    if (menu == null || control == null || menu.Visible || menu.Items.Count <= 0 || !control.Focused || !control.Visible || !control.IsHandleCreated || !control.Enabled || Form.ActiveForm != control.FindForm())
      return;
    menu.Show(control, location);
  }
}
