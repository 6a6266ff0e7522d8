using System.Collections.Generic;

namespace Belverel.Console.Web.Library.ViewModels
{
    /// <summary>
    /// The settings and tokens offered when building a configuration string.
    /// </summary>
    public class ConfigurationStringBuilderViewModel
    {
        public IEnumerable<SettingViewModel> Settings { get; set; }

        public IEnumerable<TokenViewModel> Tokens { get; set; }
    }
}
