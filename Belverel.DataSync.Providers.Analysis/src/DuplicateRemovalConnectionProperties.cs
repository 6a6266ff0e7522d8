/*
 * Presents a duplicate-removal reader's file name and mode in a property grid. Each property reads
 * and writes straight through to the reader, so grid edits take effect on the reader at once. The
 * class keeps no state apart from the reader reference.
 */
using System.ComponentModel;
using System.Drawing.Design;
using Belverel.DataSync.Providers.Analysis.TypeEditors;

namespace Belverel.DataSync.Providers.Analysis
{
	/// <summary>
	/// ConnectionProperties for Duplicate Removal.
	/// </summary>
	public class DuplicateRemovalConnectionProperties
	{
		private readonly DuplicateRemovalDataSourceReader _reader;

		[Category("Settings")]
		[Description("DataSync project to use as the source data.")]
		[Editor(typeof(PathTypeEditor), typeof(UITypeEditor))]
		public string FileName
		{
			get { return _reader.FileName; }
			set { _reader.FileName = value; }
		}

		[Category("Settings")]
		[Description("Duplicate Removal mode to use.")]
		public DuplicateRemovalMode Mode
		{
			get { return _reader.Mode; }
			set { _reader.Mode = value; }
		}

		public DuplicateRemovalConnectionProperties(DuplicateRemovalDataSourceReader reader)
		{
			_reader = reader;
		}
	}
}
