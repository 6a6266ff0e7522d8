using System.Drawing;
using System.Windows.Forms;
using Belverel.BDC.Studio.Properties;

namespace Belverel.BDC.Studio
{
    /// <summary>
    /// The one image list the trees, toolbars and grids share; images sit in ImageIndex order.
    /// </summary>
    class ImageHelper
    {
        private static ImageList _defaultImageList;

        public static ImageList DefaultImageList
        {
            get
            {
                if (_defaultImageList == null)
                {
                    ImageList list = new ImageList();
                    list.ColorDepth = ColorDepth.Depth32Bit;
                    list.ImageSize = new Size(16, 16);
                    list.TransparentColor = Color.Transparent;

                    // Same order as ImageIndex.
                    list.Images.Add(Resources.Servers);
                    list.Images.Add(Resources.server);
                    list.Images.Add(Resources.Database);
                    list.Images.Add(Resources.folder);
                    list.Images.Add(Resources.tablehs);
                    list.Images.Add(Resources.text_code_colored);
                    list.Images.Add(Resources.table_view);
                    list.Images.Add(Resources.table_selection_column);
                    list.Images.Add(Resources.arrow_up_blue);
                    list.Images.Add(Resources.arrow_down_blue);
                    list.Images.Add(Resources.delete2);
                    list.Images.Add(Resources.row_add);
                    list.Images.Add(Resources._class);
                    list.Images.Add(Resources.method);
                    list.Images.Add(Resources.property);
                    list.Images.Add(Resources.refresh);

                    _defaultImageList = list;
                }
                return _defaultImageList;
            }
        }
    }
}
