// Stand-in for xsp4, the Mono web server: Debian's xsp4 crashes at start on this Mono. It serves one ASP.NET
// folder on 127.0.0.1 through Mono's own System.Web: each request from an HttpListener is run by
// HttpRuntime in the folder's application domain, and its status, headers and body are sent back.
// Usage: mono WebHost.exe FOLDER PORT   (WebHost.exe must also lie in FOLDER/bin)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace WebHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string folder = Path.GetFullPath(args[0]);
            string prefix = "http://127.0.0.1:" + args[1] + "/";
            Host host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", folder);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Serving " + folder + " on " + prefix);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(host, context));
            }
        }

        private static void Serve(Host host, HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            List<string> headers = new List<string>();
            foreach (string name in request.Headers.AllKeys)
            {
                headers.Add(name);
                headers.Add(request.Headers[name]);
            }
            string path = request.Url.AbsolutePath.TrimStart('/');
            string query = request.Url.Query.TrimStart('?');
            // The request body is never read or handed on, and Request keeps SimpleWorkerRequest's
            // entity-body members, which report no body, so a POST reaches ASP.NET without its
            // form data, unlike xsp4, which passes the body through.
            Reply reply = host.Process(path, query, request.HttpMethod, headers.ToArray(), request.Url.Host, request.LocalEndPoint.Port);
            HttpListenerResponse response = context.Response;
            response.StatusCode = reply.Status;
            for (int i = 0; i < reply.Headers.Length; i += 2)
            {
                if (reply.Headers[i].Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
                response.AddHeader(reply.Headers[i], reply.Headers[i + 1]);
            }
            response.ContentLength64 = reply.Body.Length;
            response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
            response.Close();
        }
    }

    [Serializable]
    public class Reply
    {
        public int Status;
        public string[] Headers;
        public byte[] Body;
    }

    /// <summary>
    /// Lives in the ASP.NET application domain and runs one request at a time through HttpRuntime.
    /// </summary>
    public class Host : MarshalByRefObject
    {
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// serverName and port are what the request came to, so that Request.Url is the address that was asked for.
        /// </summary>
        public Reply Process(string page, string query, string verb, string[] headers, string serverName, int port)
        {
            Request request = new Request(page, query, verb, headers, serverName, port);
            HttpRuntime.ProcessRequest(request);
            request.Finished.WaitOne();
            return new Reply { Status = request.Status, Headers = request.ResponseHeaders.ToArray(), Body = request.Body.ToArray() };
        }
    }

    internal class Request : SimpleWorkerRequest
    {
        private readonly string verb;
        private readonly string serverName;
        private readonly int port;
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public readonly ManualResetEvent Finished = new ManualResetEvent(false);
        public readonly List<string> ResponseHeaders = new List<string>();
        public readonly MemoryStream Body = new MemoryStream();
        public int Status = 200;

        public Request(string page, string query, string verb, string[] headerPairs, string serverName, int port)
            : base(page, query, TextWriter.Null)
        {
            this.verb = verb;
            this.serverName = serverName;
            this.port = port;
            for (int i = 0; i < headerPairs.Length; i += 2)
                headers[headerPairs[i]] = headerPairs[i + 1];
        }

        public override string GetHttpVerbName()
        {
            return verb;
        }

        public override string GetServerName()
        {
            return serverName;
        }

        public override int GetLocalPort()
        {
            return port;
        }

        public override string GetKnownRequestHeader(int index)
        {
            return GetUnknownRequestHeader(GetKnownRequestHeaderName(index));
        }

        public override string GetUnknownRequestHeader(string name)
        {
            string value;
            return headers.TryGetValue(name, out value) ? value : null;
        }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            Status = statusCode;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            ResponseHeaders.Add(name);
            ResponseHeaders.Add(value);
        }

        public override void SendResponseFromMemory(byte[] data, int length)
        {
            Body.Write(data, 0, length);
        }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (FileStream file = File.OpenRead(filename))
            {
                file.Seek(offset, SeekOrigin.Begin);
                byte[] data = new byte[length < 0 ? file.Length - offset : length];
                int read = 0, n;
                while (read < data.Length && (n = file.Read(data, read, data.Length - read)) > 0) read += n;
                Body.Write(data, 0, read);
            }
        }

        public override void EndOfRequest()
        {
            Finished.Set();
        }
    }
}
