/*
 * Holds the exception passed to the Error hook. It does not derive from Exception, so it cannot be
 * thrown. HasException is simply a check that ExceptionObject is non-null.
 */
using System;

namespace Belverel.DataSync
{
    public class ProjectAutomationException
    {
        private Exception _exception;

        public bool HasException
        {
            get
            {
                return this.ExceptionObject != null;
            }
        }

        public Exception ExceptionObject
        {
            get
            {
                return this._exception;
            }
            set
            {
                this._exception = value;
            }
        }

        public ProjectAutomationException()
        {
        }
    }
}
