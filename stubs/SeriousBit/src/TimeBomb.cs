// Stand-in for SeriousBit.Licensing.TimeBomb (SeriousBit licensing library, not served by any
// package registry). The real one keeps a hidden trial start date per application; as a licence
// stand-in it always refuses, so no trial is ever active.
using System;

namespace SeriousBit.Licensing
{
    public class TimeBomb
    {
        private readonly int _days;
        private readonly Guid _applicationId;
        private DateTime _endDate = DateTime.MinValue;

        public TimeBomb(int days, Guid applicationId)
        {
            _days = days;
            _applicationId = applicationId;
        }

        /// <summary>Reads the trial state; the stand-in records no trial start.</summary>
        public void Update()
        {
            _endDate = DateTime.MinValue;
        }

        /// <summary>Always false: no trial is granted.</summary>
        public bool IsTrialActive
        {
            get { return false; }
        }

        public DateTime EndDate
        {
            get { return _endDate; }
        }
    }
}
