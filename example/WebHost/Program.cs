// The example host's part: serves the site folder over HTTP on 127.0.0.1 and hands each request to
// ASP.NET, as the host web application's server does for the plug-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace WebHost
{
    /// <summary>
    /// Program runs a loopback HttpListener loop, copies each request into a serializable Call,
    /// hands it to AspNetHost inside ASP.NET's application domain, and writes the returned Reply
    /// back to the client.
    /// </summary>
    public static class Program
    {
        static string siteDir;
        /// <summary>
        /// Every queued request reads this field, and Serve replaces it when the application domain
        /// has been unloaded.
        /// </summary>
        static AspNetHost host;

        public static int Main(string[] args)
        {
            // The port is required and must parse as an int; for example, "WebHost.exe abc" prints
            // the usage and exits with code 2.
            if (args.Length < 1 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: WebHost.exe <port> [siteDir]");
                return 2;
            }
            // With no second argument, the site is the "site" folder beside the executable;
            // GetFullPath makes a relative argument absolute against the current directory.
            siteDir = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site"));
            host = CreateHost();

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"listening on http://127.0.0.1:{port}/");
            // The loop never ends, and each accepted context is served on a thread-pool thread, so
            // requests run concurrently.
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        /// <summary>
        /// Creates a new ASP.NET application domain rooted at siteDir with virtual path "/", and
        /// returns a proxy to an AspNetHost living there.
        /// </summary>
        static AspNetHost CreateHost() =>
            (AspNetHost)ApplicationHost.CreateApplicationHost(typeof(AspNetHost), "/", siteDir);

        static void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                // The body is buffered in full first, so the client's Content-Length and
                // Transfer-Encoding are dropped and Content-Length is re-added with the real size;
                // a chunked 1200-byte upload reaches ASP.NET as Content-Length 1200.
                var body = new MemoryStream();
                request.InputStream.CopyTo(body);
                var headers = request.Headers.AllKeys
                    .Where(k => !k.Equals("Content-Length", StringComparison.OrdinalIgnoreCase) && !k.Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase))
                    .Select(k => new[] { k, request.Headers[k] }).ToList();
                if (body.Length > 0)
                    headers.Add(new[] { "Content-Length", body.Length.ToString() });

                // Path is unescaped for ASP.NET while RawUrl keeps the client's form, and Query
                // loses its leading '?', so "?a=1" becomes "a=1".
                var call = new Call
                {
                    Verb = request.HttpMethod,
                    Path = Uri.UnescapeDataString(request.Url.AbsolutePath),
                    Query = request.Url.Query.TrimStart('?'),
                    RawUrl = request.RawUrl,
                    Headers = headers.ToArray(),
                    Body = body.ToArray(),
                    RemoteAddress = request.RemoteEndPoint.Address.ToString(),
                    LocalPort = request.LocalEndPoint.Port,
                };
                Reply reply;
                try
                {
                    // Blocks until the worker request has finished and its Reply is filled.
                    reply = host.Process(call);
                }
                catch (AppDomainUnloadedException)
                {
                    // ASP.NET unloads its application when the site's bin/ or Web.config change: start it again.
                    Console.Error.WriteLine("site changed, restarting the ASP.NET application");
                    host = CreateHost();
                    // The retry happens only once; a second failure falls to the outer catch and
                    // answers 500.
                    reply = host.Process(call);
                }

                response.StatusCode = reply.Status;
                // Content-Type and Location go through the response's own properties, and the
                // listed connection and length headers are not copied, since the length comes from
                // ContentLength64 below.
                foreach (var h in reply.Headers)
                {
                    if (h[0].Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) response.ContentType = h[1];
                    else if (h[0].Equals("Location", StringComparison.OrdinalIgnoreCase)) response.RedirectLocation = h[1];
                    else if (!new[] { "Content-Length", "Transfer-Encoding", "Connection", "Keep-Alive", "Server", "Date" }.Contains(h[0], StringComparer.OrdinalIgnoreCase))
                        response.Headers.Add(h[0], h[1]);
                }
                response.ContentLength64 = reply.Body.Length;
                response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                // Setting the status can itself throw once output has started, so that error is
                // swallowed.
                try { response.StatusCode = 500; } catch { }
            }
            finally
            {
                // Runs on success and failure alike, so every accepted request gets its response
                // closed.
                response.Close();
            }
        }
    }

    /// <summary>One request as it crosses into ASP.NET's application domain.</summary>
    [Serializable]
    public class Call
    {
        /// <summary>
        /// Only strings, arrays and ints are stored, so the [Serializable] Call is copied by value
        /// into the other application domain.
        /// </summary>
        public string Verb, Path, Query, RawUrl, RemoteAddress;
        public string[][] Headers;
        public byte[] Body;
        public int LocalPort;
    }

    /// <summary>The answer as it comes back.</summary>
    [Serializable]
    public class Reply
    {
        /// <summary>
        /// Stays 200 when ASP.NET never calls SendStatus.
        /// </summary>
        public int Status = 200;
        public List<string[]> Headers = new List<string[]>();
        public byte[] Body;
    }

    /// <summary>Lives in ASP.NET's application domain (created by ApplicationHost) and runs requests there.</summary>
    public class AspNetHost : MarshalByRefObject
    {
        /// <summary>
        /// A null lease means the proxy held in Program.host does not time out between requests.
        /// </summary>
        public override object InitializeLifetimeService() => null;   // lives as long as the process

        public Reply Process(Call call)
        {
            var worker = new WorkerRequest(call);
            HttpRuntime.ProcessRequest(worker);
            // ProcessRequest can return before the request completes, so this waits for
            // EndOfRequest to set Done.
            worker.Done.WaitOne();
            return worker.Reply;
        }
    }

    /// <summary>Hands ASP.NET the verb, path, query, headers and body, and collects status, headers and body.</summary>
    public class WorkerRequest : SimpleWorkerRequest
    {
        readonly Call call;
        readonly MemoryStream output = new MemoryStream();
        public readonly Reply Reply = new Reply();
        public readonly ManualResetEvent Done = new ManualResetEvent(false);

        /// <summary>
        /// The base receives the path without its leading slash, but the overrides below answer
        /// with the Call's own verb, path and URL.
        /// </summary>
        public WorkerRequest(Call call) : base(call.Path.TrimStart('/'), call.Query, null)
        {
            this.call = call;
        }

        public override string GetHttpVerbName() => call.Verb;
        public override string GetFilePath() => call.Path;
        /// <summary>
        /// Empty path info means the whole path is taken as the file path.
        /// </summary>
        public override string GetPathInfo() => "";
        public override string GetRawUrl() => call.RawUrl;
        public override string GetRemoteAddress() => call.RemoteAddress;
        public override int GetLocalPort() => call.LocalPort;

        /// <summary>
        /// Matches names case-insensitively and returns the first match or null; later duplicates
        /// are ignored by these lookups.
        /// </summary>
        string Header(string name) => call.Headers.FirstOrDefault(h => h[0].Equals(name, StringComparison.OrdinalIgnoreCase))?[1];
        public override string GetKnownRequestHeader(int index) => Header(GetKnownRequestHeaderName(index));
        public override string GetUnknownRequestHeader(string name) => Header(name);
        /// <summary>
        /// Unknown headers are those for which ASP.NET has no known-header index.
        /// </summary>
        public override string[][] GetUnknownRequestHeaders() => call.Headers.Where(h => GetKnownRequestHeaderIndex(h[0]) < 0).ToArray();

        public override byte[] GetPreloadedEntityBody() => call.Body;
        /// <summary>
        /// The whole body is preloaded, so ReadEntityBody has nothing left and returns 0.
        /// </summary>
        public override bool IsEntireEntityBodyIsPreloaded() => true;
        public override int ReadEntityBody(byte[] buffer, int size) => 0;

        public override void SendStatus(int statusCode, string statusDescription) => Reply.Status = statusCode;
        public override void SendKnownResponseHeader(int index, string value) => Reply.Headers.Add(new[] { GetKnownResponseHeaderName(index), value });
        public override void SendUnknownResponseHeader(string name, string value) => Reply.Headers.Add(new[] { name, value });
        /// <summary>
        /// Response bytes build up in output until EndOfRequest copies them into Reply.Body.
        /// </summary>
        public override void SendResponseFromMemory(byte[] data, int length) => output.Write(data, 0, length);
        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            var bytes = File.ReadAllBytes(filename);
            // A negative length means up to the end of the file; with a 1000-byte file, offset 200
            // and length -1, 800 bytes are written.
            output.Write(bytes, (int)offset, (int)(length < 0 ? bytes.Length - offset : length));
        }
        public override void SendResponseFromFile(IntPtr handle, long offset, long length) => throw new NotSupportedException();

        // Mono ends a request with EndOfRequest, or, when the application fails to start, with a final flush only.
        public override void FlushResponse(bool finalFlush)
        {
            // Non-final flushes do nothing, and output stays buffered.
            if (finalFlush) EndOfRequest();
        }

        public override void EndOfRequest()
        {
            Reply.Body = output.ToArray();
            // Releases the Process call, which then returns Reply across the domain boundary.
            Done.Set();
        }
    }
}
