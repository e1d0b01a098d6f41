/*
 * Two exception types: one holding only a message, and one that also records an arbitrary source
 * object, set at construction and exposed read-only through SourceObject.
 */
using System;

namespace Jalvador.HMI.Support
{
    public class TGDNotSupportedException : Exception
    {
        public TGDNotSupportedException(string message)
            : base(message)
        {
        }
    }

    public class HMIException : Exception
    {
        private readonly object m_SourceObject;

        public object SourceObject
        {
            get { return m_SourceObject; }
        }

        public HMIException(Object source, string message)
            : base(message)
        {
            m_SourceObject = source;
        }
    }
}
