/*
 * Exposes the reader's source-project list to a property grid, so edits made in the grid change
 * the reader's own Sources list directly. This class holds no state of its own.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using Belverel.DataSync.Providers.Analysis.TypeEditors;

namespace Belverel.DataSync.Providers.Analysis
{
	internal class AnalysisGroupByConnectionProperties
	{
		private readonly AnalysisGroupByDataSourceReader _reader;

		[Category("Settings")]
		[Description("DataSync project(s) to use as the source data.")]
		[Editor(typeof(SourceFilePropertyEditor), typeof(UITypeEditor))]
		// ReSharper disable once ConvertToAutoProperty
		public List<SourceFileProperty> Sources => _reader.Sources;

		public AnalysisGroupByConnectionProperties(AnalysisGroupByDataSourceReader reader)
		{
			_reader = reader;
		}
	}
}
