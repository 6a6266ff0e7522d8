/*
 * Holds one group's state while projects are read. It keeps the key, the group-by column values,
 * and for each value column the list of raw values collected so far. Both dictionaries compare
 * names case-insensitively.
 */
using System;
using System.Collections.Generic;

namespace Belverel.DataSync.Providers.Analysis
{
	class AnalysisGroupByItem
	{
		public string Key { get; set; }

		public Dictionary<String, object> GroupByValues { get; set; }
		public Dictionary<String, List<object>> Values { get; set; }

		public AnalysisGroupByItem()
		{
			this.GroupByValues = new Dictionary<String, object>(StringComparer.OrdinalIgnoreCase);
			this.Values = new Dictionary<string, List<object>>(StringComparer.OrdinalIgnoreCase);
		}

		public void AddGroupBy(string key, object value)
		{
			GroupByValues[key] = value;
		}

		/// <summary>
		/// The first value for a name starts a new list. Later values append in read order, which
		/// First, Last and Mode depend on.
		/// </summary>
		public void AddValue(string key, object value)
		{
			if (Values.ContainsKey(key))
			{
				this.Values[key].Add(value);
			}
			else
			{
				Values.Add(key, new List<object> { value });
			}
		}
	}
}
