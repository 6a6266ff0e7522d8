/*
 * Turns a raw argument array into a CommandLineOptions holder in one left-to-right pass in Parse.
 * An argument that starts with "-" or "/" is a switch. NormaliseArg strips the prefixes and
 * everything from the first colon to get the key, and GetValue takes the trimmed text after the
 * first colon. Recognised keys set flags, paths or property pairs. Unknown switches are dropped
 * without error, and every other argument is kept in order as a positional argument.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Each Get/Set pair reads and writes one field, but the field names differ from the accessor names
/// (for example, GetQuiet/SetQuiet use _version). Go by the accessor, not by the field name.
/// </summary>
internal sealed class CommandLineOptions
{
	private bool _helpRequired;
	private bool _version;
	private bool _noLogo;
	private bool _silent;
	private string _settingsFileDirectory;
	private string _logFile;
	
	private List<string> _unControlArgs = new List<string>();
	private IDictionary<string, string> _additionalArgs = new Dictionary<string, string>();

	public bool GetShowHelp()
	{
		return _helpRequired;
	}

	public void SetShowHelp(bool value)
	{
		_helpRequired = value;
	}

	public bool GetQuiet()
	{
		return _version;
	}

	public void SetQuiet(bool value)
	{
		_version = value;
	}

	public bool GetInteractive()
	{
		return _noLogo;
	}

	public void SetInteractive(bool value)
	{
		_noLogo = value;
	}

	public bool GetReadOnly()
	{
		return _silent;
	}

	public void SetReadOnly(bool value)
	{
		_silent = value;
	}

	public string GetInputPath()
	{
		return _settingsFileDirectory;
	}

	public void SetInputPath(string value)
	{
		_settingsFileDirectory = value;
	}

	public string GetOutputPath()
	{
		return _logFile;
	}

	public void SetOutputPath(string value)
	{
		_logFile = value;
	}
	
	public IDictionary<string, string> GetProperties()
	{
		return _additionalArgs;
	}

	public void SetProperties(IDictionary<string, string> value)
	{
		_additionalArgs = value;
	}

	public List<string> GetPositionalArguments()
	{
		return _unControlArgs;
	}

	public void SetPositionalArguments(List<string> value)
	{
		_unControlArgs = value;
	}
	
	#region Static Parser
	public static CommandLineOptions Parse(string[] args)
	{
		CommandLineOptions options = new CommandLineOptions();

		// A repeated scalar switch overwrites the earlier value. A repeated -p key replaces its
		// earlier entry, because the dictionary indexer assigns rather than adds.
		foreach (string arg in args)
		{
		    if (IsFileOrArgument(arg))
		    {
		        // For example, "/sf:C:\data" gives key "sf" (prefix stripped, cut at the colon at
		        // index 2) and value "C:\data" (everything after the first colon). A switch
		        // without a colon, such as "-sf", gets the whole argument "-sf" as its value.
		        string key = NormaliseArg(arg);
		        string value = GetValue(arg);

		        if (key.Equals("help", StringComparison.OrdinalIgnoreCase) ||
		            key.Equals("?", StringComparison.OrdinalIgnoreCase))
		        {
		            options.SetShowHelp(true);
		        }
		        else if (key.Equals("version", StringComparison.OrdinalIgnoreCase) ||
		                 key.Equals("v", StringComparison.OrdinalIgnoreCase))
		        {
		            options.SetQuiet(true);
		        }
		        else if (key.Equals("silent", StringComparison.OrdinalIgnoreCase) ||
		                 key.Equals("s", StringComparison.OrdinalIgnoreCase))
		        {
		            // "-s" always sets the interactive flag. The read-only flag is set only for
		            // "-s:nl" or "-s:nologo", so a bare "-s", whose value is "-s", leaves it
		            // false.
		            options.SetInteractive(true);
		            options.SetReadOnly(string.Equals(value, "nl", StringComparison.OrdinalIgnoreCase) ||
		                           string.Equals(value, "nologo", StringComparison.OrdinalIgnoreCase));
		        }
		        else if (key.Equals("settings", StringComparison.OrdinalIgnoreCase) ||
		                 key.Equals("sf", StringComparison.OrdinalIgnoreCase))
		        {
		            options.SetInputPath(value);
		        }
                else if (key.Equals("log", StringComparison.OrdinalIgnoreCase) ||
                         key.Equals("l", StringComparison.OrdinalIgnoreCase))
                {
                    options.SetOutputPath(value);
                }
		        else if (key.Equals("property", StringComparison.OrdinalIgnoreCase) ||
		                 key.Equals("p", StringComparison.OrdinalIgnoreCase))
		        {
		            // "-p:retries=3" stores ("retries", "3"). A value without "=" becomes a key
		            // with a null value.
		            Tuple<string, string> keyValue = GetKeyAndValue(value);
		            options.GetProperties()[keyValue.Item1] = keyValue.Item2;
		        }
		    }
		    else
		    {
                options.GetPositionalArguments().Add(arg);
		    }
		}
		return options;
	}

    /// <summary>
    /// Any leading "-" or "/" counts as a switch, so "/tmp/x" or "-5" is parsed as a switch and
    /// never reaches the positional list.
    /// </summary>
    private static bool IsFileOrArgument(string value)
	{
		if (value.StartsWith("-"))
		{
			return true;	
		}
	
		if (value.StartsWith("/"))
		{
			return true;	
		}

	    return false;

	}

	/// <summary>
	/// Recursive: strips any number and mix of leading "-" and "/", so "--help" and "/-help" both
	/// give "help". A colon only cuts the key when it isn't the first character left.
	/// </summary>
	private static string NormaliseArg(string value)
	{
		if (value.StartsWith("-"))
		{
			return NormaliseArg(value.Substring(1));
		}
	
		if (value.StartsWith("/"))
		{
			return NormaliseArg(value.Substring(1));
		}
	
		int colonIndex = value.IndexOf(":");
	
		if (colonIndex > 0)
		{
			return NormaliseArg(value.Substring(0, colonIndex));
		}
	
		return value;			
	}

    private static string GetValue(string input)
    {
        int colonIndex = input.IndexOf(':');
        int spaceIndex = input.IndexOf(' ');

        int indexOfValue = colonIndex;

        if (spaceIndex > 0 && spaceIndex < -1)
        {
            indexOfValue = spaceIndex;
        }

        // A switch always starts with "-" or "/", so a colon at index 0 isn't possible here. With
        // no colon, the whole input is returned unchanged.
        if (indexOfValue > 0)
        {
            return input.Substring(colonIndex + 1).Trim();
        }

        return input;
    }

    private static Tuple<string, string> GetKeyAndValue(string kv)
    {
        if (!String.IsNullOrEmpty(kv))
        {
            // Splits at the first "=" and trims both parts, so "a = b=c" gives ("a", "b=c"). A
            // leading "=" or no "=" at all leaves the whole string as the key.
            int colonIndex = kv.IndexOf('=');
            if (colonIndex > 0)
            {
                return new Tuple<string, string>(kv.Substring(0, colonIndex).Trim(), kv.Substring(colonIndex + 1).Trim());
            }
        }
    
        return new Tuple<string, string>(kv, null);
    }

    #endregion
}
