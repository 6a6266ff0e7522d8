/*
 * Holds two thread limits for parallel work, both set only in the constructor. MaxThreads is the
 * processor count capped at 8 (16 cores give 8, 4 give 4), and SysMaxThreads is always 128.
 */
using System;

namespace Belverel.DataSync
{
    public class ParallelExecutionOptions
    {
        private int MaxDegreeOfParallelism;

        public ParallelExecutionOptions()
        {
            SetMaxThreads(Environment.ProcessorCount);

            if (MaxThreads > 8)
                SetMaxThreads(8);

            SetSysMaxThreads(128);
        }

        public int MaxThreads => MaxDegreeOfParallelism;

        private void SetMaxThreads(int maxThreads)
        {
            MaxDegreeOfParallelism = maxThreads;
        }

        public int SysMaxThreads { get; private set; }

        private void SetSysMaxThreads(int maxThreads)
        {
            SysMaxThreads = maxThreads;
        }
    }
}
