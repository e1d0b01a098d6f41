/*
 * Tracks outstanding Modbus TCP transactions as request and response pairs. Push registers the
 * pair before sending so a fast reply can already find it, writes the frame under a send lock, and
 * then asks the application layer to receive. Pop, called from the receive path, removes and
 * returns the pair with a given transaction id. Because the send lock also spans the synchronous
 * receive, callers on that path complete one exchange at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Jalvador.ModbusLib.Models.Core;
using Jalvador.ModbusLib.Models.Transport;
using Jalvador.ModbusLib.Models.Interfaces;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using System.Net.Sockets;
using Jalvador.ModbusLib.Properties;

namespace Jalvador.ModbusLib.Models.TCP
{
    class RequestQueueTcp : IRequestQueue
    {
        /// <summary>
        /// Kept in insertion order and searched linearly; guarded by _queueLock, which is separate
        /// from the send lock so Pop can run while a send is in progress.
        /// </summary>
        List<KeyValuePair<Request, Response>> _queue = new List<KeyValuePair<Request, Response>>();
        object _queueLock = new object();

        private ITransport _transport;
        ApplicationLayerTcp _app;

        object _sendLock = new object();
        public RequestQueueTcp(ITransport transport, ApplicationLayerTcp app)
        {
            _transport = transport;
            _app = app;
        }

        public void Dispose()
        {
            _queue.Clear();
            _sendLock = null;
        }

        public Response Push(Request request, ICommunicationsContext context)
        {
            Response response = null;
            lock (_queueLock)
            {
                // create a response for this request
                response = new Response(request);

                // store the transaction in the queue
                _queue.Add(new KeyValuePair<Request, Response>(request, response));
            }

            lock (_sendLock)
            {
                try
                {
                    using (_transport.BeginIO(context))
                    {
                        // transmit the request
                        _transport.Writer.Write(request.Adu.Data, 0, (int)request.Adu.Length);
                    }
                }
                catch (Exception ex)
                {
                    // remove this request from the queue before rethrow as it did not get transmitted
                    lock (_queueLock)
                    {
                        // Searched by reference; the index stays -1 if the receive path has
                        // already popped this request.
                        int index = -1;
                        for (int i = 0; i < _queue.Count; ++i)
                        {
                            if (_queue[i].Key == request)
                            {
                                index = i;
                                break;
                            }
                        }
                        if (index >= 0)
                            _queue.RemoveAt(index);
                    }

                    // rethrow
                    throw ex.PreserveStack();
                }
                
                // Runs only after a successful write, since a failed one has already left by
                // rethrowing.
                ApplicationLayerTcp.DumpBytes(false, request.Adu.Data, 0, request.Adu.Length);

                string error = string.Empty;
                // wait for the response to arrive and be written to the pending request buffer
				if (!_app.ReceiveResponseSync(this, context, out error))
                {
                    // Dropping the pair means a late reply with this id is discarded as unknown;
                    // the response itself is failed with the receive error.
                    lock (_queueLock)
                        _queue.RemoveAll(p => p.Key == request);
                    response.Signal(false, string.Format(Jalvador.ModbusLib.Properties.Resources.StrFailedToReceiveResponse_0_, error));
                }
            }

            // With a client thread this response may still be pending and completes when the
            // thread reads its reply.
            return response;
        }

        /// <summary>
        /// Removes and returns the first pair whose transaction id matches; with no match both outs
        /// stay null and false is returned.
        /// </summary>
        public bool Pop(ushort id, out Request request, out Response response)
        {
            request = null;
            response = null;

            KeyValuePair<Request, Response> pair;
            lock (_queueLock)
            {
                for (int index = 0; index < _queue.Count; ++index)
                {
                    pair = _queue[index];

                    // Every queued request is expected to carry an ADUTcp.
                    ADUTcp adu = pair.Key.Adu as ADUTcp;

                    if (adu.Header.TransactionId == id)
                    {
                        request = pair.Key;
                        response = pair.Value;

                        _queue.RemoveAt(index);

                        return true;
                    }
                }
            }
            return false;
        }
    }
}
