/*
 * Completes an RTU exchange synchronously: Push wraps the request in a response whose disposal
 * hands the application layer's channel back, then reads the reply into it before returning.
 * Nothing is held in a queue; the application layer has already written the request.
 */
using System.IO;

using Jalvador.ModbusLib.Models.Core;
using Jalvador.ModbusLib.Models.Interfaces;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.ModbusLib.Models.RTU
{
    class RequestQueueRTU : IRequestQueue
    {
        ApplicationLayerRtu _app;

        Stream _writer;

        public RequestQueueRTU(Stream stream, ApplicationLayerRtu app)
        {
            _writer = stream;
            _app = app;
        }

        public void Dispose()
        {
            _writer = null;
            _app = null;
        }

        class ResponseRTU : Response
        {
            private ApplicationLayerRtu _app;
            public ResponseRTU(Request request, ApplicationLayerRtu app) : base(request)
            {
                _app = app;
            }

            /// <summary>
            /// The channel is released once; clearing _app keeps a second Dispose from releasing a
            /// channel that a later exchange may hold.
            /// </summary>
            public override void Dispose()
            {
                base.Dispose();
                if (_app != null)
                {
                    _app.ReleaseChannel();
                    _app = null;
                }
            }
        }

        public Response Push(Request request, ICommunicationsContext context)
        {
            Response response = new ResponseRTU(request, _app);
            _app.ReceiveResponseSync(response, context);
            return response;
        }
    }
}
