/*
 * Returns the first control in a collection, or null when the collection is null or has no
 * controls, rather than throwing on an index.
 */
using System.Windows.Forms;

namespace Belverel.DataSync.Run
{
   internal static class ControlCollectionExtensions
    {
        public static Control FirstControl(this Control.ControlCollection controls)
        {
            if (controls != null && controls.Count > 0)
            {
                return controls[0];
            }
            return null;
        }
    }
}
