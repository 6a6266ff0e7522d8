/*
 * Table description holding an update key column and its data type, two format strings, and a
 * column collection that starts empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace Belverel.Console.Library.Entities
{
	public class WebStoreTableSchema
	{
		public string UpdateKeyColumn { get; set; }
		
		public string UpdateKeyColumnDataType { get; set; }

		public string BlobNameColumnFormat { get; set;  }
		
		public string BlobUrlFormat { get; set; }
		
		public ICollection<WebStoreTableColumn> Columns { get; set; } = new List<WebStoreTableColumn>();
	}
}
