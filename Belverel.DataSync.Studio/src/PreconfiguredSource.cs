/// <summary>
/// Project node for the given path whose details are set to custom action mode at construction.
/// </summary>
internal sealed class PreconfiguredSource : ProjectNode
{
	public PreconfiguredSource(string path) : base(path)
	{
		this.SetDetails(ActionMode.Custom);
	}
}
