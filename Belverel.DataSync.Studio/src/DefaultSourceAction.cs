/// <summary>
/// Text value preset at construction to the schema reconciliation status message.
/// </summary>
internal sealed class DefaultSourceAction : TextValueBase
{
	public DefaultSourceAction()
	{
		this.SetText("Reconciling schema...");
	}
}
