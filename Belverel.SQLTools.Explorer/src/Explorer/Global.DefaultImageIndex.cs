namespace Belverel.SQLTools.Explorer
{
    public sealed partial class Global
    {
        /// <summary>
        /// Images of the tabs the window manager opens, as indexes of DefaultImageList.
        /// </summary>
        public enum DefaultImageIndex
        {
            NewScriptWindow = ImageIndex.New,
            NewDesignerWindow = ImageIndex.QueryDesign,
            NewResultsWindow = ImageIndex.Grid,
            NewTableDesignWindow = ImageIndex.Table,
            NewServerProcessesWindow = ImageIndex.Server,
            NewDataComparisonWindow = ImageIndex.Differences
        }
    }
}
