/*
 * Supplies an exception type carrying only a message and an optional inner cause, just as
 * System.Exception does.
 */
using System;

namespace SerialDmxDriver.Common.Exceptions
{
    public class RdmTimeoutException : Exception
    {
        public RdmTimeoutException() { }
        public RdmTimeoutException(string message) : base(message) { }
        public RdmTimeoutException(string message, Exception inner) : base(message, inner) { }
    }
}
