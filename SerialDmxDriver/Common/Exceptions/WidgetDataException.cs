/*
 * Defines an exception type whose constructors pass the message and inner exception unchanged to
 * the base class.
 */
using System;

namespace SerialDmxDriver.Common.Exceptions
{
    public class WidgetDataException : Exception
    {
        public WidgetDataException() { }
        public WidgetDataException(string message) : base(message) { }
        public WidgetDataException(string message, Exception inner) : base(message, inner) { }
    }
}
