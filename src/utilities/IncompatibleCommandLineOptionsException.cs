/*
 * A serializable ApplicationException subclass, separate from CommandLineException, whose only
 * constructor passes its message straight to the base class.
 */
using System;

namespace appupdatercommon.utilities
{
    [Serializable]
    public class IncompatibleCommandLineOptionsException : ApplicationException
    {
        public IncompatibleCommandLineOptionsException(string message)
            : base(message)
        {
        }

    }

}
