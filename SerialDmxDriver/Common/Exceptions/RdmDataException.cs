/*
 * Declares an exception that adds no fields, so catch blocks can tell it apart only by its type.
 */
using System;

namespace SerialDmxDriver.Common.Exceptions
{
    public class RdmDataException : Exception
    {
        public RdmDataException() { }
        public RdmDataException(string message) : base(message) { }
        public RdmDataException(string message, Exception inner) : base(message, inner) { }
    }
}
