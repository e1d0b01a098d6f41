/*
 * Copies an exception's type name, message, stack trace, source, data, target site and inner chain
 * into a serializable object, recursing through FromException for inner and loader exceptions.
 * ErrorCode is filled only for ExternalException and LoaderExceptions only for
 * ReflectionTypeLoadException; in other cases both stay null.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Jalvador.BaseLib
{
    /// <summary>
    /// A serializable snapshot of an exception, including its inner and loader exceptions.
    /// </summary>
    [Serializable]
    public class ExceptionInfo
    {
        /// <summary>
        /// Short type name only, without the namespace.
        /// </summary>
        public string Type { get; private set; }
        public string Message { get; private set; }
        public string ErrorCode { get; private set; }
        public string StackTrace { get; private set; }
        public string Source { get; private set; }
        public IDictionary Data { get; private set; }
        public string TargetSite { get; private set; }
        public ExceptionInfo InnerException { get; private set; }
        public ExceptionInfo[] LoaderExceptions { get; private set; }

        public ExceptionInfo()
        {
        }

        public static ExceptionInfo FromException(Exception ex)
        {
            if (ex == null)
            {
                // A null exception yields null, which also ends the inner-exception recursion.
                return null;
            }
            var info = new ExceptionInfo()
            {
                Type = ex.GetType().Name,
                Message = ex.Message,
                StackTrace = ex.StackTrace,
                Source = ex.Source,
                Data = ex.Data,
                TargetSite = ex.TargetSite != null ? ex.TargetSite.ToString() : null,
                InnerException = ex.InnerException != null ? FromException(ex.InnerException) : null,
            };

            if (ex is ExternalException)
            {
                // Stored as the decimal text of the integer code.
                info.ErrorCode = (ex as ExternalException).ErrorCode.ToString();
            }

            if (ex is ReflectionTypeLoadException)
            {
                // Null entries in the loader array map to null through the same null check.
                info.LoaderExceptions = (ex as ReflectionTypeLoadException).LoaderExceptions.Select( le => FromException(le)).ToArray();
            }
            return info;
        }
    }
}
