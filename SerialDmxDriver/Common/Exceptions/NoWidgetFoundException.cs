/*
 * Defines a stateless exception type; every constructor only forwards its arguments to
 * System.Exception.
 */
using System;

namespace SerialDmxDriver.Common.Exceptions
{
    public class NoWidgetFoundException : Exception
    {
        public NoWidgetFoundException() { }
        public NoWidgetFoundException(string message) : base(message) { }
        public NoWidgetFoundException(string message, Exception inner) : base(message, inner) { }
    }
}
