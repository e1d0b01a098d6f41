/*
 * Exception for a failed transfer to a controller that keeps its ErrorContext and adds that
 * context's error text to the message.
 */
using System;
using System.Linq;
using System.Text;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    public class TransferToControllerException : ApplicationException
    {
        public ErrorContext Error { get; private set; }

        /// <summary>
        /// Ends the message with a period if it lacks one and, when ErrorString is non-empty,
        /// appends it on a new line. For example, "Upload failed" with "timeout" gives "Upload
        /// failed.\r\ntimeout".
        /// </summary>
        private static string FormatMessage(string errorMessage, ErrorContext error)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(errorMessage);
            if (!errorMessage.EndsWith("."))
                sb.Append(".");
            if (error != null && !string.IsNullOrEmpty(error.ErrorString))
            {
                sb.Append("\r\n");
                sb.Append(error.ErrorString);
            }

            return sb.ToString();
        }

        public TransferToControllerException(string errorMessage, ErrorContext error, Exception innerException)
            : base(FormatMessage(errorMessage, error), innerException)
        {
            Error = error;
        }

        public TransferToControllerException(string errorMessage, ErrorContext error)
            : this(errorMessage, error, null)
        {
        }
    }
}
