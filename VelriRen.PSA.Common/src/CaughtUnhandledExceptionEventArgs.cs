/*
 * Carries the exception caught by an unhandled-exception handler to event subscribers, read-only
 * once constructed.
 */
using System;

namespace VelriRen.PSA.Common
{
    public class CaughtUnhandledExceptionEventArgs : System.EventArgs
    {
        private readonly Exception exception;

        public CaughtUnhandledExceptionEventArgs(Exception exception)
            => this.exception = exception;

        public Exception Exception => this.exception;
    }
}
