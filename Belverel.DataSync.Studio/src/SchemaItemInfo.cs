/*
 * Wraps a DataSchemaItem fixed at construction together with five integer attributes, which have
 * plain setters and are combined into one ordering key.
 */
using Belverel.DataSync;

internal sealed class SchemaItemInfo
{
	private DataSchemaItem schemaItem;

	private int position;

	private int length;

	private int depth;

	private int rank;

	private int weight;

	public SchemaItemInfo(DataSchemaItem dataSchemaItem)
	{
		this.SetSchemaItem(dataSchemaItem);
	}

	public DataSchemaItem SchemaItem()
	{
		return schemaItem;
	}

	private void SetSchemaItem(DataSchemaItem dataSchemaItem)
	{
		schemaItem = dataSchemaItem;
	}

	public int Position()
	{
		return position;
	}

	public void SetPosition(int i)
	{
		position = i;
	}

	public int Length()
	{
		return length;
	}

	public void SetLength(int i)
	{
		length = i;
	}

	public int Depth()
	{
		return depth;
	}

	public void SetDepth(int i)
	{
		depth = i;
	}

	public int Rank()
	{
		return rank;
	}

	public void SetRank(int i)
	{
		rank = i;
	}

	public int Weight()
	{
		return weight;
	}

	public void SetWeight(int i)
	{
		weight = i;
	}

	public int ComputeKey()
	{
		// Position is multiplied by 10000 so that it decides the order while the other four values
		// add up to less than 10000. For example, position 3, depth 2, length 5, rank 1 and weight
		// 0 give 30008.
		return Position() * 10000 + Depth() + Length() + Rank() + Weight();
	}
}
