/*
 * Declares an exception type with no extra data, so a catch clause can match it by type alone.
 */
using System;

namespace SerialDmxDriver.Common.Exceptions
{
    public class WidgetConnectionException : Exception
    {
        public WidgetConnectionException() { }
        public WidgetConnectionException(string message) : base(message) { }
        public WidgetConnectionException(string message, Exception inner) : base(message, inner) { }
    }
}
