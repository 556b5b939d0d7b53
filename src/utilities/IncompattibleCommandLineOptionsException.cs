/*
 * An ApplicationException subclass that adds no members; its two constructors pass an optional
 * message straight to the base class.
 */
using System;

namespace appupdatercommon.utilities
{
    public class IncompattibleCommandLineOptionsException : ApplicationException
    {
        public IncompattibleCommandLineOptionsException(String message):base(message)
        {
        }
        public IncompattibleCommandLineOptionsException():base()
        {
        }
    }
}
