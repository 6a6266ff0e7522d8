namespace Belverel.DataSync.Studio.Actions
{
    /// <summary>
    /// Project Action To Swap the Data Source and Data Destination.
    /// </summary>
    class ActionToolsSwapSides : UIAction
    {
        /// <summary>
        /// Swaps source and destination and mirrors the mapping to match.
        /// </summary>
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            // Save Current Project State and Revert
            var dataSource = Project.Current.SourceData;
            var dataDestination = Project.Current.DestData;
            // The map is captured and swapped before reloading, since loading the sides may change
            // the current schema.
            var dataSchema = state.GetDataSchema(false).ToSwappedMap();

            state.LoadDataDestination(dataSource);
            state.LoadDataSource(dataDestination);
            state.LoadMap(dataSchema);

            return UIActionResult.Success;
        }
    }
}
