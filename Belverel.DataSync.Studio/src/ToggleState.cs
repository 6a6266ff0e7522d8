/// <summary>
/// Holds two independent booleans, _isDirty and _isFileMode, read and written through the first and
/// second flag accessors. Both start false.
/// </summary>
internal sealed class ToggleState
{
	private bool _isDirty;

	private bool _isFileMode;

	public ToggleState()
	{
	}

	public bool GetFirstFlag()
	{
		return this._isDirty;
	}

	public void SetFirstFlag(bool isDirty)
	{
		this._isDirty = isDirty;
	}

	public bool GetSecondFlag()
	{
		return this._isFileMode;
	}

	public void SetSecondFlag(bool isFileMode)
	{
		this._isFileMode = isFileMode;
	}
}
