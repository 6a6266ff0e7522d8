/*
 * Describes one configured step: its names, handler type name, position, and the handler instance
 * with its parent.
 */
namespace Belverel.DataSync.Run.Models
{
    public class HandlerInfo
    {
        public HandlerInfo()
        {

        }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public string TypeName { get; set; }

        public int StepIndex { get; set; }

        public Interfaces.IStepHandler Handler { get; set; }

        public Interfaces.IStepParentHandler Parent { get; set; }

        /// <summary>
        /// Compares TypeName ordinally with the full name of DataSyncStepHandler, so only an exact
        /// match counts; the log writer uses this to decide whether to write row counts.
        /// </summary>
        public bool IsDataSyncHandler
        {
            get
            {
                return string.Equals(TypeName, typeof(Handlers.DataSyncStepHandler).FullName);
            }
        }
    }
}
