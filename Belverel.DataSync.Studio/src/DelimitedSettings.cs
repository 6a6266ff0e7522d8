/// <summary>
/// Splits one delimited configuration string into up to six trimmed parts, exposed through getters.
/// The parts are set only by the constructor, in position order. For example, "a, b ,c" gives "a",
/// "b" and "c" for the first three parts and null for the fourth to sixth.
/// </summary>
internal sealed class DelimitedSettings
{
    private string _firstPart;
    private string _secondPart;
    private string _thirdPart;
    private string _fourthPart;
    private string _fifthPart;
    private string _sixthPart;

    /// <summary>
    /// Uses a comma as the default separator.
    /// </summary>
    public DelimitedSettings(string config) : this(config, ',')
    {
    }

    public DelimitedSettings(string config, char splitter)
    {
        // A null, empty or whitespace config leaves all six parts null.
        if (!string.IsNullOrWhiteSpace(config))
        {
            // Empty pieces are kept, so "a,,b" makes the second part an empty string rather than
            // null. Quotes get no special treatment.
            var split = config.Split(new[] { splitter });

            // Pieces after the sixth match no case and are dropped. With fewer pieces, the later
            // parts stay null.
            for (int i = 0; i < split.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        {
                            SetFirstPart(split[i].Trim());
                            break;
                        }
                    case 1:
                        {
                            SetSecondPart(split[i].Trim());
                            break;
                        }
                    case 2:
                        {
                            SetThirdPart(split[i].Trim());
                            break;
                        }
                    case 3:
                        {
                            SetFourthPart(split[i].Trim());
                            break;
                        }
                    case 4:
                        {
                            SetFifthPart(split[i].Trim());
                            break;
                        }
                    case 5:
                        {
                            SetSixthPart(split[i].Trim());
                            break;
                        }
                }
            }
        }
    }

    public string GetFirstPart()
    {
        return _firstPart;
    }

    private void SetFirstPart(string value)
    {
        _firstPart = value;
    }

    public string GetSecondPart()
    {
        return _secondPart;
    }

    private void SetSecondPart(string value)
    {
        _secondPart = value;
    }

    public string GetThirdPart()
    {
        return _thirdPart;
    }

    private void SetThirdPart(string value)
    {
        _thirdPart = value;
    }

    public string GetFourthPart()
    {
        return _fourthPart;
    }

    private void SetFourthPart(string value)
    {
        _fourthPart = value;
    }

    public string GetFifthPart()
    {
        return _fifthPart;
    }

    private void SetFifthPart(string value)
    {
        _fifthPart = value;
    }

    public string GetSixthPart()
    {
        return _sixthPart;
    }

    private void SetSixthPart(string value)
    {
        _sixthPart = value;
    }
}
