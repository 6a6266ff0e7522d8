/*
 * Parses a definition text into a mapping and lazily yields one ProviderParameter per field pair,
 * built from the pair's first and second text; parsing waits until enumeration starts.
 */
using Belverel.DataSync.Providers;
using System.Collections.Generic;
using System.Windows.Forms;

internal sealed partial class ProviderParameterPanel : UserControl, ISettingsWriter
{
    private static IEnumerable<ProviderParameter> GetProviderParameters(string definition)
    {
        MappingDefinition mapping = XmlModelReader.ParseText(definition);
        foreach (TextPair pair in mapping.Fields())
        {
            yield return new ProviderParameter(pair.GetFirstText(), pair.GetSecondText());
        }
    }
}
