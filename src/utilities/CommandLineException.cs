/*
 * A serializable ApplicationException subclass whose only constructor passes its message straight
 * to the base class.
 */
using System;

namespace appupdatercommon.utilities
{
    [Serializable]
    public class CommandLineException : ApplicationException
    {
        public CommandLineException(string message)
            : base(message)
        {
        }

    }

}
