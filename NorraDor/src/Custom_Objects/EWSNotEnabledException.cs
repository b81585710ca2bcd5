using System;

namespace NorraDor.Custom_Objects
{
    /// <summary>
    /// Own type, so callers can catch the EWS case apart from other errors.
    /// </summary>
    public class EWSNotEnabledException : Exception
    {
        public EWSNotEnabledException() { }
        public EWSNotEnabledException(string message) : base(message) { }
        public EWSNotEnabledException(string message, Exception inner) : base(message, inner) { }
    }
}
