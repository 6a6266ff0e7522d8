/// <summary>
/// Turns a command name into a new ExecutionStep by checking it against a fixed sequence of
/// looked-up strings; the first match wins and each call builds a fresh object. Two names both give
/// a JsonPreviewProvider, one with true and one with false. Any name with no match becomes a
/// MessageCommand that carries the name, and the one-argument Create passes null as the argument.
/// </summary>
internal sealed class ReaderFactory
{
	public static ExecutionStep Create(string name)
	{
		return ReaderFactory.Create(name, null);
	}

	public static ExecutionStep Create(string name, string argument)
	{
		if (name == StringLookup.o(-85464200))
		{
			return new ReloadAction();
		}
		if (name == StringLookup.o(-85491393))
		{
			return new JsonPreviewProvider(true);
		}
		if (name == StringLookup.o(-85464247))
		{
			return new OpenFileAction();
		}
		if (name == StringLookup.o(-85464231))
		{
			return new SaveFileAction();
		}
		if (name == StringLookup.o(-85491444))
		{
			return new RefreshAction();
		}
		if (name == StringLookup.o(-85491428))
		{
			return new RequestHandler();
		}
		if (name == StringLookup.o(-85476129))
		{
			return new JsonPreviewProvider(false);
		}
		if (name == StringLookup.o(-85491221))
		{
			return new SchemaXmlBuilder();
		}
		if (name == StringLookup.o(-85491214))
		{
			return new JsonSourceImporter();
		}
		return new MessageCommand(name);
	}
}
