/*
 * Wraps a StepStatisticsItem of aggregated run figures for one step. It reads and writes the ID,
 * name, duration links, latest, minimum, average and maximum durations, and the run and failure
 * counts straight through to the entity. The list of failed runs is kept on the view model itself
 * and created on first read, so reading it never gives null. The string properties format the
 * durations and the failure count for display.
 */
using Belverel.Console.Library.Entities;
using System;
using System.Collections.Generic;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class StepStatisticsItemViewModel
    {
        private readonly StepStatisticsItem _StepStatisticsItem;
        /// <summary>
        /// Backing list for FailedStepInstances. It stays null until first read or assignment, and
        /// it is not part of the wrapped entity.
        /// </summary>
        private List<LogInstanceViewModel> _FailedStepInstances;

        /// <summary>
        /// The item is not checked, and every forwarding property dereferences it.
        /// </summary>
        public StepStatisticsItemViewModel(StepStatisticsItem stepStatisticsItem)
        {
            _StepStatisticsItem = stepStatisticsItem;
        }

        public int ID
        {
            get { return _StepStatisticsItem.ID; }
            set { _StepStatisticsItem.ID = value; }
        }
        public string Name
        {
            get { return _StepStatisticsItem.Name; }
            set { _StepStatisticsItem.Name = value; }
        }
        public string MinDurationLink
        {
            get { return _StepStatisticsItem.MinDurationLink; }
            set { _StepStatisticsItem.MinDurationLink = value; }
        }
        public string MaxDurationLink
        {
            get { return _StepStatisticsItem.MaxDurationLink; }
            set { _StepStatisticsItem.MaxDurationLink = value; }
        }

        public TimeSpan LatestDuration
        {
            get { return _StepStatisticsItem.LatestDuration; }
            set { _StepStatisticsItem.LatestDuration = value; }
        }

        public TimeSpan MinDuration
        {
            get { return _StepStatisticsItem.MinDuration; }
            set { _StepStatisticsItem.MinDuration = value; }
        }

        public TimeSpan AvgDuration
        {
            get { return _StepStatisticsItem.AvgDuration; }
            set { _StepStatisticsItem.AvgDuration = value; }
        }

        public TimeSpan MaxDuration
        {
            get { return _StepStatisticsItem.MaxDuration; }
            set { _StepStatisticsItem.MaxDuration = value; }
        }
        public long RunCount
        {
            get { return _StepStatisticsItem.RunCount; }
            set { _StepStatisticsItem.RunCount = value; }
        }
        public long FailureCount
        {
            get { return _StepStatisticsItem.FailureCount; }
            set { _StepStatisticsItem.FailureCount = value; }
        }

        public List<LogInstanceViewModel> FailedStepInstances
        {
            get
            {
                // Because the list is created on demand, a view can add to it or enumerate it
                // without a null check. Assigning null resets it, so the next read creates a new
                // empty list.
                if (_FailedStepInstances == null)
                {
                    _FailedStepInstances = new List<LogInstanceViewModel>();
                }
                return _FailedStepInstances;
            }
            set { _FailedStepInstances = value; }
        }

        public string MinDurationString
        {
            get
            {
                // Shows hours, minutes and seconds with two digits each and leaves out
                // milliseconds. For example, 1 minute 5.25 seconds gives +00:01:05. The other
                // duration strings below use the same format.
                return $"+{MinDuration.Hours:D2}:{MinDuration.Minutes:D2}:{MinDuration.Seconds:D2}";
            }
        }

        public string MaxDurationString
        {
            get
            {
                return $"+{MaxDuration.Hours:D2}:{MaxDuration.Minutes:D2}:{MaxDuration.Seconds:D2}";
            }
        }

        public string AvgDurationString
        {
            get
            {
                return $"+{AvgDuration.Hours:D2}:{AvgDuration.Minutes:D2}:{AvgDuration.Seconds:D2}";
            }
        }

        public string LatestDurationString
        {
            get
            {
                return $"+{LatestDuration.Hours:D2}:{LatestDuration.Minutes:D2}:{LatestDuration.Seconds:D2}";
            }
        }

        public string FailureCountString
        {
            get
            {
                // ToString is called without a culture argument, so the current culture formats
                // the count.
                return FailureCount.ToString();
            }
        }
    }
}
