/*
 * Two switches that let AutoMap keep empty or single-valued source columns.
 */
namespace Belverel.DataSync.Studio.AutoMapper
{
    internal class AutoMapOptions
    {
        public bool IncludeNullColumns { get; set; }
        public bool IncludeSameDataColumns { get; set; }
    }
}
