using System.Drawing;

namespace Belverel.SQLTools.Explorer.resources
{
    /// <summary>
    /// The 16x16 icons of the object tree and menus. The icon files are not part of the source,
    /// so each is a blank placeholder image.
    /// </summary>
    internal static class ImageResources
    {
        private static Bitmap Blank()
        {
            return new Bitmap(16, 16);
        }

        public static Bitmap Database { get { return Blank(); } }
        public static Bitmap Databases { get { return Blank(); } }
        public static Bitmap Servers { get { return Blank(); } }
        public static Bitmap about { get { return Blank(); } }
        public static Bitmap arrow_down_blue { get { return Blank(); } }
        public static Bitmap arrow_up_blue { get { return Blank(); } }
        public static Bitmap book_blue { get { return Blank(); } }
        public static Bitmap businessmen { get { return Blank(); } }
        public static Bitmap copy { get { return Blank(); } }
        public static Bitmap cube_blue { get { return Blank(); } }
        public static Bitmap cubes { get { return Blank(); } }
        public static Bitmap cut { get { return Blank(); } }
        public static Bitmap data_connection { get { return Blank(); } }
        public static Bitmap delete2 { get { return Blank(); } }
        public static Bitmap disk_blue { get { return Blank(); } }
        public static Bitmap document { get { return Blank(); } }
        public static Bitmap document_new { get { return Blank(); } }
        public static Bitmap folder { get { return Blank(); } }
        public static Bitmap harddisk { get { return Blank(); } }
        public static Bitmap id_card2 { get { return Blank(); } }
        public static Bitmap link { get { return Blank(); } }
        public static Bitmap paste { get { return Blank(); } }
        public static Bitmap printer { get { return Blank(); } }
        public static Bitmap printer_view { get { return Blank(); } }
        public static Bitmap refresh { get { return Blank(); } }
        public static Bitmap table_selection_column { get { return Blank(); } }
        public static Bitmap table_sql_create { get { return Blank(); } }
        public static Bitmap table_sql_run { get { return Blank(); } }
        public static Bitmap table_view { get { return Blank(); } }
        public static Bitmap tablehs { get { return Blank(); } }
        public static Bitmap text_code_colored { get { return Blank(); } }
    }
}
