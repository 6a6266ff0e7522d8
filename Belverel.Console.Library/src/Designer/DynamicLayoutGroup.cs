/*
 * A named group of rows with a title, description and style, plus optional row data as
 * name-to-value maps. It builds HTML form names and IDs from its Name, an index and a field name.
 */
using System;
using System.Collections.Generic;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Library.Designer
{
	/// <summary>
	/// Basic building block for gui layout
	/// </summary>
	public class DynamicLayoutGroup
	{
		public string Name { get; set; }

		public string Title { get; set; }

		public string Description { get; set; }

		public IList<DynamicLayoutRow> Rows { get; set; } = new List<DynamicLayoutRow>();
		
		public DynamicLayoutGroupStyle Style { get; set; }

		public IList<IDictionary<string, object>> RowData { get; set; }


		public DynamicLayoutGroup()
		{
		}
		
		public DynamicLayoutGroup(params DynamicLayoutRow[] rows)
		{
			// Copies the given rows into a new list. A null array throws ArgumentNullException.
			Rows = new List<DynamicLayoutRow>(rows);
		}
		
		public DynamicLayoutGroup(IEnumerable<DynamicLayoutRow> rows)
		{
			Rows = new List<DynamicLayoutRow>(rows);
		}

		public string ToHtmlElementName(int index, string name)
		{
			// For example, Name Fields with index 2 and field Url gives
			// ConfigurationData.Fields[2].Url, and the ID variant gives
			// ConfigurationData_Fields_2__Url. A null Name renders as an empty segment.
			return $"ConfigurationData.{Name}[{index}].{name}";
		}

		public string ToHtmlElementId(int index, string name)
		{
			return $"ConfigurationData_{Name}_{index}__{name}";
		}
	}
}
