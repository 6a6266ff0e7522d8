/*
 * Three-way choice: Default, or an explicit Yes or No.
 */
namespace Belverel.DataSync.Studio
{
    internal enum ChangeSetMode
    {
        Default,
        Yes,
        No,
    }
}
