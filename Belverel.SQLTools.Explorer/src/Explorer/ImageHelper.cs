/*
 * Builds the explorer's icon list of 16×16, 24-bit images from embedded resources, with fuchsia
 * pixels treated as transparent. Callers pick icons by index, so the order of entries is what ties
 * each index to its picture. Global.DefaultImageList keeps one shared instance made by this
 * factory.
 */
using System.Windows.Forms;
using Belverel.SQLTools.Explorer.resources;

namespace Belverel.SQLTools.Explorer
{
	/// <summary>
	/// Exposes only a static factory; instances of the class hold no state.
	/// </summary>
	public class ImageHelper
	{
		/// <summary>
		/// Each call returns a new ImageList that the caller owns. Code that only needs the common
		/// icons should read Global.DefaultImageList so the list is created just once.
		/// </summary>
		public static ImageList GetImageList()
		{
			// Each entry is added with fuchsia as the transparent colour. An entry's index is its
			// position, 0 through 48 for these 49 entries. Some resources appear more than once,
			// such as Databases at 1, 2 and 3 and folder at 5, 21 and 22, so different node kinds
			// can share a picture while keeping their own index. Inserting or removing an entry
			// shifts every later index and changes the icons shown by any code that uses those
			// numbers.
			return new ImageList
			{
				ImageSize = new System.Drawing.Size(16, 16),
				ColorDepth = ColorDepth.Depth24Bit,
				Images =
				{
					{ImageResources.Servers, System.Drawing.Color.Fuchsia},      // 0 Server
					{ImageResources.Databases, System.Drawing.Color.Fuchsia },   // 1 Database
					{ImageResources.Databases, System.Drawing.Color.Fuchsia },   // 2 SqlDatabase
					{ImageResources.Databases, System.Drawing.Color.Fuchsia },   // 3 SqlAssembly
					{ImageResources.Database, System.Drawing.Color.Fuchsia },   // 4 SqlAssembly Database
					{ImageResources.folder, System.Drawing.Color.Fuchsia },   // 5 Folder
					{ImageResources.tablehs, System.Drawing.Color.Fuchsia },         // 6 Tables
					{ImageResources.text_code_colored, System.Drawing.Color.Fuchsia },          // 7 SqlView
					{ImageResources.table_view, System.Drawing.Color.Fuchsia },                // 8 Table View
					{ImageResources.table_selection_column, System.Drawing.Color.Fuchsia },   // 9 Table Column
					{ImageResources.businessmen, System.Drawing.Color.Fuchsia },                // 10 User
					{ImageResources.cubes, System.Drawing.Color.Fuchsia },                        // 11 Roles
					{ImageResources.cube_blue, System.Drawing.Color.Fuchsia },                        // 12 Role
					{ImageResources.table_selection_column, System.Drawing.Color.Fuchsia },                // 13 Parameter
					{ImageResources.data_connection, System.Drawing.Color.Fuchsia },                        // 14 Layout Tab
					{ImageResources.document_new, System.Drawing.Color.Fuchsia },                        // 15 Query Document
					{ImageResources.Servers, System.Drawing.Color.Fuchsia },                        // 16 AssemblyFiles
					{ImageResources.table_sql_run, System.Drawing.Color.Fuchsia },                        // 17 TableType
					{ImageResources.refresh, System.Drawing.Color.Fuchsia},                        // 18 SqlFunction
					{ImageResources.document, System.Drawing.Color.Fuchsia},                        // 19 Document
					{ImageResources.tablehs, System.Drawing.Color.Fuchsia },                        // 20 Data Folder
					{ImageResources.folder, System.Drawing.Color.Fuchsia},                        // 21 SchemaFolders
					{ImageResources.folder, System.Drawing.Color.Fuchsia},                        // 22 SchemaFolders
					{ImageResources.disk_blue, System.Drawing.Color.Fuchsia},                        // 23 DbBackup
					{ImageResources.cut, System.Drawing.Color.Fuchsia},                        // 24 Cut
					{ImageResources.copy, System.Drawing.Color.Fuchsia},                        // 25 Copy
					{ImageResources.paste, System.Drawing.Color.Fuchsia},                       //  26 Paste
					{ImageResources.about, System.Drawing.Color.Fuchsia},                        // 27 About Box
					{ImageResources.Servers, System.Drawing.Color.Fuchsia},                        // 28 Query Plan
					{ImageResources.document, System.Drawing.Color.Fuchsia},                        // 29 Query Plan
					{ImageResources.harddisk, System.Drawing.Color.Fuchsia},                        // 30 Query History
					{ImageResources.delete2, System.Drawing.Color.Fuchsia},                        // 31 Query History
					{ImageResources.table_sql_create, System.Drawing.Color.Fuchsia},						// 32 Add SQL Table
					{ImageResources.Servers, System.Drawing.Color.Fuchsia},						//33
					{ImageResources.Database, System.Drawing.Color.Fuchsia},						//34
					{ImageResources.id_card2, System.Drawing.Color.Fuchsia},						//35
					{ImageResources.businessmen, System.Drawing.Color.Fuchsia},						//36
					{ImageResources.table_view, System.Drawing.Color.Fuchsia},						//37
					{ImageResources.delete2, System.Drawing.Color.Fuchsia},						//38
					{ImageResources.table_selection_column, System.Drawing.Color.Fuchsia},						//39
					{ImageResources.link, System.Drawing.Color.Fuchsia},						//40
					{ImageResources.book_blue, System.Drawing.Color.Fuchsia},						//41
					{ImageResources.tablehs, System.Drawing.Color.Fuchsia },                        // 42 PgSqlTableFunction
					{ImageResources.document, System.Drawing.Color.Fuchsia },                        // 43 PgSqlSequence
					{ImageResources.Servers, System.Drawing.Color.Fuchsia },                        // 44  SqlCLRStoredProcedure
					{ImageResources.arrow_down_blue, System.Drawing.Color.Fuchsia },                        // 45 PgSqlSequence
					{ImageResources.arrow_up_blue, System.Drawing.Color.Fuchsia },                        // 46  SqlCLRStoredProcedure
					{ImageResources.printer, System.Drawing.Color.Fuchsia},													// 47 Printer
					{ImageResources.printer_view, System.Drawing.Color.Fuchsia}													// 48 Printer Preview
				}
			};
		}

	}
}
