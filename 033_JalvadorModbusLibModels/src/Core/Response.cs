/*
 * Carries the outcome of one request. A receiver calls Signal with success or an error message,
 * and the caller's Wait polls until that happens or the context is force-cancelled. Wait then
 * throws for a cancel, a missing result or a failure. Function and Adu are read through the
 * originating request, so they work only until Dispose clears it.
 */
using System;
using System.Threading;
using Jalvador.CommunicationsLibrary;
using Jalvador.ModbusLib.Models.Core.Functions;
using Jalvador.ModbusLib.Models.Interfaces;
using Jalvador.ModbusLib.Properties;

namespace Jalvador.ModbusLib.Models.Core
{
    public class Response : System.IDisposable
    {
        private Request _request;
        /// <summary>
        /// Null until Signal is called, then true for a good reply and false for a failed one.
        /// </summary>
        private bool? _result;
        private string _errorMessage = string.Empty;

        public Response(Request request)
        {
            _request = request;
        }

        public virtual void Dispose()
        {
            _request = null;
        }

        public Function Function
        {
            get
            {
                return _request.Function;
            }
        }

        public ADU Adu
        {
            get
            {
                return _request.Adu;
            }
        }

        public void Wait(ICommunicationsContext context)
        {
            // Polls every 10 ms with no time limit of its own, and a Cancel without the Forced
            // flag keeps it waiting. context must not be null.
            while ((!context.Cancel || !context.CancelReasons.HasFlag(CancelReasons.Forced))
                && !_result.HasValue)
            {
                Thread.Sleep(10);
            }

            if (context.Cancel && context.CancelReasons.HasFlag(CancelReasons.Forced))
            {
                throw new OperationCanceledException();
            }

            if (!_result.HasValue)
            {
                throw new TimeoutException("Response not received.");
            }

            if (!_result.Value)
            {
                // A failure surfaces as an ApplicationException carrying the message passed to
                // Signal.
                throw new ApplicationException(ErrorMessage);
            }
        }

        public void Signal(bool responseReceived, string errorMessage = "")
        {
            // The message is stored before the result that Wait polls.
            _errorMessage = errorMessage;
            _result = responseReceived;
        }

        public bool Result
        {
            get
            {
                // False both for a failure and when no result has been signalled yet.
                return _result ?? false;
            }
        }

        public string ErrorMessage
        {
            get
            {
                if (!_result.HasValue)
                {
                    return Resources.StrResponseNotReceivedYet_;
                }
                else
                {
                    return _errorMessage;
                }
            }
        }
    }
}
