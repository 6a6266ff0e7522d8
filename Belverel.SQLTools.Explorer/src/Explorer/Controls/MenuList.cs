/*
 * Draws each ListBox row itself as centred bold text, with the selected row on a navy background
 * in white. Any change of selection repaints the whole list.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Belverel.SQLTools.Explorer.Controls
{
    internal class MenuList : ListBox
    {
        public MenuList()
        {
            this.DrawMode = DrawMode.OwnerDrawVariable;
            this.ItemHeight = 72;
            this.DrawItem += new DrawItemEventHandler(MenuList_DrawItem);
            this.SelectedIndexChanged += new System.EventHandler(MenuList_SelectedIndexChanged);
        }

        private void MenuList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Repainting the whole list also redraws the row that was selected before, so it loses
            // its navy highlight.
            this.Invalidate();
        }

        private void MenuList_DrawItem(object sender, DrawItemEventArgs e)
        {
            if (this.Items.Count > 0)
            {
                Brush b = Brushes.Black;
                Font dFont = new Font(Font, FontStyle.Bold);
                StringFormat sFormat = new StringFormat();
                sFormat.Alignment = StringAlignment.Center;
                sFormat.LineAlignment = StringAlignment.Center;
                sFormat.Trimming = StringTrimming.Word;

                // DrawItem can arrive with index -1, which would be out of range for Items.
                if (e.Index > -1)
                {
                    // Rows that are not selected get no background fill and are drawn in black.
                    if (e.Index == this.SelectedIndex)
                    {
                        b = Brushes.White;
                        e.Graphics.FillRectangle(Brushes.Navy, e.Bounds);
                    }

                    e.Graphics.DrawString(this.Items[e.Index].ToString(), dFont, b, e.Bounds, sFormat);
                }
            }
        }
    }
}
