namespace Belverel.DataSync.Run.Interfaces
{
    /// <summary>
    /// A step that holds child steps (IStepHandler.IsParentHandler is true).
    /// </summary>
    public interface IStepParentHandler : IStepHandler
    {
    }
}
