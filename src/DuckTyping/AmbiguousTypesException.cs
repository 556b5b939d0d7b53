using System;

namespace appupdatercommon.DuckTyping
{
    /// <summary>
    /// This exception is thrown if types that are passed to a comparison method cannot be distinguished from one another
    /// in a way that enables a predictable comparison.  This means that the implementations must implement everything
    /// that's required to consider any of the following binding flags during the search process:
    ///  * Public
    ///  * NonPublic
    ///  * Instance
    ///  * Static
    /// If they don't and a search for members that lack certain of these flags is done, an instance of this exception
    /// is thrown indicating which two types are problematic for comparison.
    /// </summary>
    public sealed class AmbiguousTypesException : Exception
    {
        /// <summary>
        /// Set once in the constructor, in argument order, so callers can inspect the types without
        /// parsing the message.
        /// </summary>
        private Type m_Type1, m_Type2;

        /// <summary>
        /// Both arguments must be non-null, since FullName is read while building the message,
        /// before the base constructor runs. A null FullName, as for generic parameters, prints as
        /// empty.
        /// </summary>
        public AmbiguousTypesException(Type type1, Type type2)
            : base("Types cannot be distinguished from one another in a way that enables comparison.\r\n\r\nType 1: " + type1.FullName + "\r\nType 2: " + type2.FullName + "\r\n\r\nNOTE: This exception indicates an internal problem in the duck typing library.  Please let the author know if this exception is encountered.  (http://www.ducktypes.example)  Developers: For more information on the types involved, refer to the Type1 and Type2 properties of this exception.")
        {
            m_Type1 = type1;
            m_Type2 = type2;
        }

        public Type Type1
        {
            get { return m_Type1; }
        }

        public Type Type2
        {
            get { return m_Type2; }
        }
    }
}
