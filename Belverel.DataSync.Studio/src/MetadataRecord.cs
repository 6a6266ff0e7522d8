/*
 * Plain mutable record of text fields plus a creation time, with no validation; the string
 * properties start null.
 */
using System;

internal sealed class MetadataRecord
{
	public MetadataRecord()
	{
	}

	public string Title { get; set; }

	public string Subtitle { get; set; }

	public string Caption { get; set; }

	public DateTime CreatedAt { get; set; }

	public string Summary { get; set; }

	public string Remarks { get; set; }

	public string Notes { get; set; }
}
