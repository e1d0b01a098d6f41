/*
 * Defines exception types for TGD parsing and runtime errors, all derived from HMIException. Each
 * constructor runs String.Format only when extra arguments are given. TGDParseException also has
 * static helpers that build and throw it with fixed message texts.
 */
using System;
using Jalvador.HMI.Support;

namespace Jalvador.HMI.Support
{
    public class TGDParseException : HMIException
    {
        /// <summary>
        /// With no extra arguments, the format string is passed on unchanged, so a message that
        /// holds literal braces does not make String.Format throw.
        /// </summary>
        public TGDParseException(object source, string format, params object[] arg0)
            :
            base(source, (arg0 == null || arg0.Length == 0) ? (format) : String.Format(format, arg0))
        {
        }

        public static void ThrowInvalidAction(string actionStr, object owner)
        {
            throw new TGDParseException(owner, "Invalid action: {0}", actionStr);
        }

        public static void ThrowBadArgumentList(string argList, object owner)
        {
            throw new TGDParseException(owner, "Bad argument list: {0}", argList);
        }

        public static void ThrowReferencedItemNotAPanel(string item, object owner)
        {
            throw new TGDParseException(owner, "Referenced control '{0}' is not a panel", item);
        }

        public static void ThrowReferencedItemNotFound(string item, object owner)
        {
            throw new TGDParseException(owner, "Referenced item '{0}' not found", item);
        }

        public static void ThrowCannotParseExpression(string expr, int index, object owner)
        {
            // A negative index means no position is known, so the message leaves it out; a null
            // expression is shown as <null>.
            if (index < 0)
            {
                throw new TGDParseException(owner, "Cannot parse expression: {0}", expr ?? "<null>");
            }
            else
            {
                throw new TGDParseException(owner, "Cannot parse expression starting at pos {0}: {1}", index, expr ?? "<null>");
            }
        }
    }

    internal class TGDRuntimeException : HMIException
    {
        public TGDRuntimeException(Object sourceObject, String format, params Object[] arg0)
            :
            base(sourceObject, (arg0 == null || arg0.Length == 0) ? (format) : String.Format(format, arg0))
        {
        }
    }

    internal class TGDRuntimeExecException : TGDRuntimeException
    {
        /// <summary>
        /// Set only by the constructor. The reply text is kept apart from the message, and the base
        /// gets no source object.
        /// </summary>
        public String ServerResponse { get; private set; }

        public TGDRuntimeExecException(string message, string serverResponse)
            :
            base(null, message)
        {
            ServerResponse = serverResponse;
        }
    }
}
