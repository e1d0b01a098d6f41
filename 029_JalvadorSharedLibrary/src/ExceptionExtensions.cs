/*
 * Extension helpers that walk an exception's InnerException chain to find a given type, detect
 * cancellation or join all the messages, plus one that keeps the current stack trace before a
 * rethrow.
 */
using System;
using System.Text;
using System.Reflection;

namespace Jalvador.SharedLibrary
{
    public static class ExceptionExtensions
    {
        // Return the first exception in the chain of the indicated type.
        public static T CheckFor<T>(this Exception e) where T : Exception
        {
            // The exception itself is checked first, and a null input returns null.
            for (; e != null; e = e.InnerException)
            {
                T eOfT = e as T;
                if (eOfT != null)
                    return eOfT;
            }
            return default(T);
        }

        public static Exception PreserveStack(this Exception e)
        {
            // Invokes the non-public InternalPreserveStackTrace method by reflection; if the
            // runtime lacks that method, InvokeMember throws.
            e.GetType().InvokeMember("InternalPreserveStackTrace", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, e, null);
            return e;
        }

        public static bool IsCancel(this Exception e)
        {
            return CheckFor<CancelableOperationException>(e) != null
                || CheckFor<OperationCanceledException>(e) != null;
        }

        public static string GetMessages(this Exception e)
        {
            if (e.InnerException == null)
            {
                return e.Message;
            }
            var sb = new StringBuilder(e.Message);
            // Example: A wrapping B wrapping C gives "A", newline, "B", newline, "C".
            for (Exception innerException = e; innerException.InnerException != null; innerException = innerException.InnerException)
            {
                sb.AppendLine();
                sb.Append(innerException.InnerException.Message);
            }
            return sb.ToString();
        }
    }
}
