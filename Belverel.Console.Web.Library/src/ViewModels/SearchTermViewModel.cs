/*
 * Wraps a SearchTerm entity and passes Text reads and writes straight through to it, so changes
 * land on the wrapped instance.
 */
using Belverel.Console.Library.Entities;

namespace Belverel.Console.Web.Library.ViewModels {

    public class SearchTermViewModel {

        private SearchTerm _SearchTerm;

        public string Text {
            get { return _SearchTerm.Text; }
            set { _SearchTerm.Text = value; }
        }

        public SearchTermViewModel(SearchTerm search) {
            _SearchTerm = search;
        }
    }
}
