/*
 * Contract for reporting progress: a title, a value within a minimum–maximum range, and a
 * completion signal.
 */
using System;

namespace Belverel.SQLTools.Explorer
{
    public interface IProgressUpdate
    {
        void SetTitle(string title);
        void Progress(int min, int max, int value);
        void Completed();
    }

}
