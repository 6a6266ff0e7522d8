/// <summary>
/// Three values, with Default first so it is the zero value, then Yes and No.
/// </summary>
internal enum PromptChoice
{
	Default,
	Yes,
	No
}
