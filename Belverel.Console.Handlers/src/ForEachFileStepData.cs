using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Handlers
{
    public class ForEachFileStepData
    {
        [Designer(ControlType = DesignerControlType.TextBox, Description = "Path (folder and file pattern)", RequiredField = true)]
        public string Path { get; set; }

        [Designer(ControlType = DesignerControlType.Boolean, Description = "Include sub folders")]
        public string Recursive { get; set; }

        [Designer(ControlType = DesignerControlType.TextBox, Description = "Ouvvi Project", RequiredField = true)]
        public string ProjectName { get; set; }

        [Designer(ControlType = DesignerControlType.DropDownList, Description = "Context passed to the project", ListValuesDataSource = typeof(ForEachFileContextListItems))]
        public string Context { get; set; }

        [Designer(ControlType = DesignerControlType.DropDownList, Description = "Sort Order", ListValuesDataSource = typeof(ForEachFileSortOrderListItems))]
        public string SortOrder { get; set; }

        [Designer(ControlType = DesignerControlType.TextBox, Description = "Maximum number of files")]
        public string MaxFiles { get; set; }

        public ForEachFileStepData()
        {
            Recursive = BooleanHelper.GetBoolString(false);
            Context = "FULLPATH";
            SortOrder = "NAME";
            MaxFiles = "100";
        }
    }

    public class ForEachFileContextListItems : DesignerListCollection
    {
        public ForEachFileContextListItems(IDataService dataService)
        {
            Add(new DesignerListItem() { Value = "FULLPATH", Text = "Full Path" });
            Add(new DesignerListItem() { Value = "RELATIVEPATH", Text = "Relative Path" });
            Add(new DesignerListItem() { Value = "FILENAME", Text = "File Name" });
        }
    }

    public class ForEachFileSortOrderListItems : DesignerListCollection
    {
        public ForEachFileSortOrderListItems(IDataService dataService)
        {
            Add(new DesignerListItem() { Value = "NAME", Text = "Name" });
            Add(new DesignerListItem() { Value = "NAME_DESC", Text = "Name (descending)" });
            Add(new DesignerListItem() { Value = "CREATED", Text = "Created" });
            Add(new DesignerListItem() { Value = "CREATED_DESC", Text = "Created (descending)" });
        }
    }
}
