/*
 * Declares a bare exception type whose three constructors follow the usual System.Exception
 * pattern.
 */
using System;

namespace SerialDmxDriver.Common.Exceptions
{
    public class RdmDiscoverCollisionException : Exception
    {
        public RdmDiscoverCollisionException() { }
        public RdmDiscoverCollisionException(string message) : base(message) { }
        /// <summary>
        /// Passing the cause through keeps it available as InnerException with its own stack trace.
        /// </summary>
        public RdmDiscoverCollisionException(string message, Exception inner) : base(message, inner) { }
    }
}
