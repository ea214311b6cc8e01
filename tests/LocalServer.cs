/*
 * The constructor starts a background task that serves a set number of requests and keeps only the
 * last one. Headers and Body block on that task, so a test reads them only once every expected
 * request has arrived. FreeUrl picks the port by briefly binding port 0 on the loopback address.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Tests
{
    /// <summary>
    /// An HttpListener on 127.0.0.1 that answers the given number of requests with the given status
    /// and body, and keeps the headers and body of the last request it got.
    /// </summary>
    sealed class LocalServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// The task's result pairs the headers and the fully read body of the last request served.
        /// </summary>
        readonly Task<Tuple<NameValueCollection, string>> _received;

        public string Url { get; private set; }

        public LocalServer(int status = 200, string body = "", int requests = 1)
        {
            Url = FreeUrl();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            // The serving loop runs on a task because GetContext blocks, which lets the
            // constructor return while the listener waits.
            _received = Task.Run(() =>
            {
                Tuple<NameValueCollection, string> request = null;
                for (var i = 0; i < requests; i++)
                {
                    var context = _listener.GetContext();
                    // The request body is read to its end before the response is written.
                    request = Tuple.Create(context.Request.Headers, new StreamReader(context.Request.InputStream).ReadToEnd());
                    context.Response.StatusCode = status;
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    // Closing the response sends it and completes the request, and the loop then
                    // waits for the next one.
                    context.Response.Close();
                }
                // Earlier requests are overwritten. With requests set to 0 no request is served
                // and the result is null.
                return request;
            });
        }

        /// <summary>
        /// Both properties wait for every expected request. If fewer arrive within 10 seconds,
        /// reading either one throws TimeoutException.
        /// </summary>
        public NameValueCollection Headers { get { return Received().Item1; } }
        public string Body { get { return Received().Item2; } }

        Tuple<NameValueCollection, string> Received()
        {
            if (!_received.Wait(TimeSpan.FromSeconds(10)))
                throw new TimeoutException("No request reached " + Url);
            return _received.Result;
        }

        /// <summary>A URL on 127.0.0.1 at a port that nothing listens on.</summary>
        public static string FreeUrl()
        {
            // Port 0 lets the system choose an unused port. Stopping the listener then releases
            // it, so it can be given to the HttpListener.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return "http://127.0.0.1:" + port + "/";
        }

        public void Dispose()
        {
            // Dispose does not wait on the task, so a server whose requests never arrived is still
            // disposed without an error.
            _listener.Close();
        }
    }
}
