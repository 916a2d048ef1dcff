// Stand-in for the ASCOM Platform's exceptions (see README): the ones the driver throws.
using System;

namespace ASCOM
{
    /// <summary>
    /// Here each derives from Exception; in the ASCOM Platform they derive from DriverException and
    /// carry an error number.
    /// </summary>
    public class ActionNotImplementedException : Exception
    {
        public ActionNotImplementedException(string message) : base(message) { }
    }

    public class MethodNotImplementedException : Exception
    {
        public MethodNotImplementedException(string method) : base(method + " is not implemented") { }
    }

    public class PropertyNotImplementedException : Exception
    {
        public PropertyNotImplementedException(string property, bool accessorSet)
            : base(property + (accessorSet ? " set" : " get") + " is not implemented") { }
    }

    public class InvalidOperationException : Exception
    {
        public InvalidOperationException(string message) : base(message) { }
    }

    public class InvalidValueException : Exception
    {
        public InvalidValueException(string property, string value, string range)
            : base(property + " cannot be " + value + ", it must be " + range) { }
    }

    public class NotConnectedException : Exception
    {
        public NotConnectedException(string message) : base(message) { }
    }
}
