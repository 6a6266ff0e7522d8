/*
 * Builds a search page's view model from a SearchResult, wrapping each kind of hit in its own view
 * model with a shared TimeZoneManager. Steps are kept only when their project is among the given
 * projects and IsValid finds the search text in their name, their Content1, or the attribute
 * values and text nodes of their XML configuration. The collections are lazy LINQ queries, so
 * their view models are built anew each time they are enumerated.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;

namespace Belverel.Console.Web.Library.ViewModels {
    public class SearchResultViewModel {

        public IEnumerable<ProjectViewModel> Projects { get; set; }
        public IEnumerable<StepViewModel> Steps { get; set; }
        public IEnumerable<TriggerViewModel> Triggers { get; set; }
        public IEnumerable<StoreTableViewModel> StoreTables { get; set; }
        public bool HasResults { get; set; }

        public SearchTermViewModel SearchTerm { get; set; }

        public SearchResultViewModel(TimeZoneManager timeZoneManager, SearchTermViewModel search, IEnumerable<Project> projects, SearchResult result) {

            // Indexes projects by ID so each step can be paired with its project; duplicate
            // project IDs make ToDictionary throw.
            var projectsDict = projects.ToDictionary(k => k.ID);

            SearchTerm = search;
            Projects = result.Projects.Select(p => new ProjectViewModel(timeZoneManager, p, null));
            // The ContainsKey test runs first, so the dictionary lookup in Select never misses.
            Steps = result.Steps.Where(p => projectsDict.ContainsKey(p.ProjectID) && IsValid(search, p)).Select(s => new StepViewModel(timeZoneManager, s, projectsDict[s.ProjectID]));
            Triggers = result.Triggers.Select(t => new TriggerViewModel(timeZoneManager, t));
            StoreTables = result.StoreTables.Select(s => new StoreTableViewModel(timeZoneManager, s));

            // The first three Any calls all run because | does not short-circuit; StoreTables is
            // checked only when those three are false.
            HasResults = Projects.Any() | Steps.Any() | Triggers.Any() || StoreTables.Any();
        }

        /// <summary>
        /// Returns on the first case-insensitive ordinal substring match, e.g. the text "load"
        /// matches a step named "Bulk LOAD"; false means no field matched.
        /// </summary>
        private bool IsValid(SearchTermViewModel serachTerm, ProjectStep step) {

            if (step.Name != null) {
                if (step.Name.IndexOf(SearchTerm.Text, System.StringComparison.OrdinalIgnoreCase) != -1) {
                    return true;
                }
            }

            if (step.Content1 != null) {
                if (step.Content1.IndexOf(SearchTerm.Text, System.StringComparison.OrdinalIgnoreCase) != -1) {
                    return true;
                }
            }

            if (!string.IsNullOrEmpty(step.ConfigurationData)) {
                var xmlReader = new XmlTextReader(new StringReader(step.ConfigurationData));
                // With no resolver, external references in the XML are not fetched; malformed XML
                // makes Read throw.
                xmlReader.XmlResolver = null;
                while (xmlReader.Read()) {

                    if (xmlReader.NodeType == XmlNodeType.Element) { // attributes on element
                        while (xmlReader.MoveToNextAttribute()) {
                            var content = xmlReader.ReadContentAsString();
                            if (content != null) {
                                if (content.IndexOf(SearchTerm.Text, System.StringComparison.OrdinalIgnoreCase) != -1) {
                                    return true;
                                }
                            }
                        }
                    }

                    if (xmlReader.NodeType == XmlNodeType.Text) {
                        var nodeText = xmlReader.ReadContentAsString();
                        if (nodeText != null) {
                            if (nodeText.IndexOf(SearchTerm.Text, System.StringComparison.OrdinalIgnoreCase) != -1) {
                                return true;
                            }
                        }
                    }
                }
            }
        return false;
        }
    }
}
