using System;

namespace NorraDor.Custom_Objects
{
    /// <summary>
    /// Own type, so a catch can tell the MAPI case from other failures.
    /// </summary>
    public class MAPINotEnabledException : Exception
    {
        public MAPINotEnabledException() { }
        public MAPINotEnabledException(string message) : base(message) { }
        public MAPINotEnabledException(string message, Exception inner) : base(message, inner) { }
    }
}
