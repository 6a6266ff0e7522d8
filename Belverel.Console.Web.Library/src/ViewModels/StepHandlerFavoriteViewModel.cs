/*
 * Pairs a display name with a type name for a favourite step handler, and is marked serializable.
 */
using System;

namespace Belverel.Console.Web.Library.ViewModels
{
    [Serializable]
    public class StepHandlerFavoriteViewModel
    {
        public string DisplayName { get; set; }

        public string TypeName { get; set; }
    }
}
