/*
 * Callback contract for reporting a title, progress within a range and completion.
 */
using System;

namespace Belverel.SQLTools.Tasks
{
    interface IProgressUpdate
    {
        void SetTitle(string title);
        void Progress(int min, int max, int value);
        void Completed();
    }
}
