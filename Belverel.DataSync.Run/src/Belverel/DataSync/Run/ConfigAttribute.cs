using System.Xml.Linq;

namespace Belverel.DataSync.Run
{
    /// <summary>
    /// An attribute of a step's &lt;config&gt; element; a null value is written as an empty
    /// string (XAttribute itself refuses null).
    /// </summary>
    public class ConfigAttribute : XAttribute
    {
        public ConfigAttribute(string name, string value) : base(name, value ?? string.Empty)
        {
        }
    }
}
