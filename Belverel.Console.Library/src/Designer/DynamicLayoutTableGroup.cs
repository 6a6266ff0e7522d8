/*
 * A group whose Style is Table. It holds one row of controls plus RowData built by copying each
 * data object's public properties into a name-to-value map.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Belverel.Console.Library.Designer;

namespace Belverel.Console.Library.Designer
{
	/// <summary>
	/// Basic building block for gui layout
	/// </summary>
	public class DynamicLayoutTableGroup : DynamicLayoutGroup
	{
		public DynamicLayoutTableGroup()
		{
			Style = DynamicLayoutGroupStyle.Table;
		}
		
		public DynamicLayoutTableGroup(string name, DynamicLayoutRow row, IEnumerable<object> data) : this()
		{
			Name = name;
			Rows = new List<DynamicLayoutRow>(new[] {row});

			SetRowData(data);
		}

		public void SetRowData(IEnumerable<object> data)
		{
			// Replaces any earlier RowData. A null data sequence throws when the loop enumerates
			// it.
			RowData = new List<IDictionary<string, object>>();

			foreach (var item in data)
			{
				var row = new Dictionary<string, object>();

				//copyValues
				Array.ForEach(item.GetType().GetProperties(), delegate (PropertyInfo prop)
				{
					// Keys are property names and values are read at this moment. An indexer
					// property would throw TargetParameterCountException here.
					row.Add(prop.Name, prop.GetValue(item, null));
				});

				RowData.Add(row);
			}
		}
	}
}
