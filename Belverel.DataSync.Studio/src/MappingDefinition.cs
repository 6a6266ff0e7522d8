/*
 * Holds a named, labelled mapping made of field, filter and sort lists, each starting empty.
 * Getters return the stored list itself, so a caller that adds items changes this definition. The
 * element type of the list passed decides which SetFields overload runs, and so whether fields,
 * filters or sorts are replaced.
 */
using System.Collections.Generic;

internal sealed class MappingDefinition
{
	private string name;

	private string label;

	private List<TextPair> fields = new List<TextPair>();

	private List<TextValueBase> filters = new List<TextValueBase>();

	private List<ProviderConnectionInfo> sorts = new List<ProviderConnectionInfo>();

	public string Name()
	{
		return name;
	}

	public void SetName(string value)
	{
		name = value;
	}

	public string Label()
	{
		return label;
	}

	public void SetLabel(string value)
	{
		label = value;
	}

	public List<TextPair> Fields()
	{
		return fields;
	}

	public void SetFields(List<TextPair> value)
	{
		fields = value;
	}

	public List<TextValueBase> Filters()
	{
		return filters;
	}

	public void SetFields(List<TextValueBase> value)
	{
		filters = value;
	}

	public List<ProviderConnectionInfo> Sorts()
	{
		return sorts;
	}

	public void SetFields(List<ProviderConnectionInfo> value)
	{
		sorts = value;
	}
}
