/*
 * Numbered image indexes for the states None, Run, Skip, OK and Fail.
 */
namespace Belverel.DataSync.Run
{
    public enum ImageIndex
    {
        None = 0,

        Run = 1,

        Skip = 2,

        OK = 3,

        Fail = 4
    }
}
