/*
 * A page of results holding a name, total item and page counts, and items as name-to-value maps.
 */
using System;
using System.Collections.Generic;

namespace Belverel.Console.Library.Entities
{
	public class WebStoreResult
	{
		public string Name { get; set; }

		public int TotalItems { get; set; }

		public int TotalPages { get; set; }

		public IEnumerable<IDictionary<string, object>> Items { get; set; }
	}
}
