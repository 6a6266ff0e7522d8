using System.Runtime.InteropServices;
using System;

namespace Belverel.SQLTools.Explorer.TaskSchedulerInterop
{
    /// <summary>
    /// Mirrors a C union. Every member starts at offset 0 and shares the same storage, so only the
    /// member matching the trigger type holds meaningful data.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    struct TriggerTypeData
    {
        [FieldOffset(0)]
        public Daily daily;       // Run task daily

        [FieldOffset(0)]
        public Weekly weekly;     // Run task weekly

        [FieldOffset(0)]
        public MonthlyDate monthlyDate; // Run tasks on a date in the month

        [FieldOffset(0)]
        public MonthlyDOW monthlyDOW;   // Run tasks on a day of the week in the month
    };

    struct Daily
    {
        public UInt16 DaysInterval;        
    };

    struct Weekly
    {
        public UInt16 WeeksInterval;
        public UInt16 DaysOfTheWeek;
    };
}

namespace Belverel.SQLTools.Explorer.TaskScheduler
{
    enum WhichWeek : short
    {
        /// <summary>
        /// LastWeek is 5 and stands for the final week of the month, not a fifth week.
        /// </summary>
        FirstWeek = 1,
        SecondWeek = 2,
        ThirdWeek = 3,
        FourthWeek = 4,
        LastWeek = 5
    };
}

namespace Belverel.SQLTools.Explorer.TaskSchedulerInterop
{
    struct MonthlyDate
    {
        public UInt32 Days;
        public UInt16 Months;
    };

    struct MonthlyDOW
    {
        public UInt16 WhichWeek;
        public UInt16 DaysOfTheWeek;
        public UInt16 Months;
    };
}
