/*
 * Carries a current and a required schema level, both as plain strings.
 */
namespace Belverel.Console.Web.Library.ViewModels {

    public class SchemaErrorViewModel {

        public string CurrentSchemaLevel { get; set; }
        public string RequiredSchemaLevel { get; set; }

    }
}
