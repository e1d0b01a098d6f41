using Jalvador.CommunicationsLibrary;
using Jalvador.ModbusLib.Models.Core.Functions;
using Jalvador.ModbusLib.Models.Interfaces;

namespace Jalvador.ModbusLib.Models.Core
{
    /// <summary>
    /// Represents a Modbus request.
    /// <para>The request can be send to the remote end-point through a RequestQueue instance.</para>
    /// <para>Since a device could support queuing, we provide an optional Response.Wait() method to synchronously wait for the response to arrive.</para>
    /// </summary>
    public class Request : System.IDisposable
    {
        Function _function;
        IRequestQueue _queue;
        ADU _adu;

        public Request(Function function, ADU adu, IRequestQueue queue)
        {
            _function = function;
            _adu = adu;
            _queue = queue;
        }

        public void Dispose()
        {
            if (_adu != null)
            {
                _adu.Dispose();
                _adu = null;
            }
            _function = null;
            _queue = null;
        }

        /// <summary>
        /// Disposing the response here releases the ASCII channel, even when Wait throws. It
        /// returns itself so that callers can wrap it in a using block.
        /// </summary>
        public System.IDisposable Execute(ICommunicationsContext context)
        {
            using (Response response = _queue.Push(this, context))
            {
                response.Wait(context);
            }

            return this;
        }

        public Function Function
        {
            get
            {
                return _function;
            }
        }

        public ADU Adu
        {
            get
            {
                return _adu;
            }
        }
    }
}
