/*
 * A test HTTP server on a free port. A background thread takes requests one at a time, records
 * each one's method, raw URL, headers and full body in Requests, then lets the test's handler
 * write the answer before the response is closed. Tests inspect Requests afterwards to see what
 * the client sent. The assembly attribute turns off parallel runs, so tests that reset shared
 * singletons or register prefixes never overlap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace dormevik.Tests
{
    /// <summary>
    /// 测试用 HTTP 服务器：记录每个请求，由 handler 写回应答
    /// </summary>
    public class TestServer : IDisposable
    {
        public class Request
        {
            public string Method;
            public string Url;
            public WebHeaderCollection Headers;
            public byte[] Body;
        }

        public readonly int Port = FreePort();
        public readonly List<Request> Requests = new List<Request>();
        private readonly HttpListener listener = new HttpListener();

        public TestServer(Action<Request, HttpListenerResponse> handler)
        {
            // "*" accepts any Host header, so requests that set their own Host still reach this
            // listener.
            listener.Prefixes.Add("http://*:" + Port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        // Dispose stops the listener, which makes the blocked GetContext throw;
                        // returning here ends the thread.
                        return;
                    }
                    MemoryStream body = new MemoryStream();
                    // The body is copied before the handler runs, so Requests holds it whatever
                    // the handler does.
                    context.Request.InputStream.CopyTo(body);
                    Request request = new Request
                    {
                        Method = context.Request.HttpMethod,
                        Url = context.Request.RawUrl,
                        Headers = (WebHeaderCollection)context.Request.Headers,
                        Body = body.ToArray()
                    };
                    // Requests is filled here and read by the test thread, so additions are
                    // locked.
                    lock (Requests)
                    {
                        Requests.Add(request);
                    }
                    handler(request, context.Response);
                    // The server closes each response itself, so handlers only set status and
                    // headers and write.
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public string Url
        {
            get { return "http://127.0.0.1:" + Port + "/"; }
        }

        public static int FreePort()
        {
            // Port 0 lets the OS choose an unused port, which is read back and released for the
            // caller.
            TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            return port;
        }

        /// <summary>
        /// Writes UTF-8 text without setting a content type; any status or headers must be set
        /// before calling it.
        /// </summary>
        public static void Write(HttpListenerResponse response, string text)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
