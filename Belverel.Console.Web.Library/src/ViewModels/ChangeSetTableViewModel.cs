using System.Collections.Generic;

namespace Belverel.Console.Web.Library.ViewModels
{
    /// <summary>
    /// One page of a change set's created or deleted rows.
    /// </summary>
    public class ChangeSetTableViewModel
    {
        public int PageSize { get; set; }

        public int StepID { get; set; }

        public string Type { get; set; }

        public int Total { get; set; }

        public List<ChangeSetColumnViewModel> Columns { get; } = new List<ChangeSetColumnViewModel>();

        public List<object[]> Rows { get; } = new List<object[]>();
    }
}
