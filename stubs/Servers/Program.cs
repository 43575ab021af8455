// Replacements for the outside services the plug-in talks to: one console program; each service
// listens on its own 127.0.0.1 port and works from the data file it is started with.
//   Servers.exe <name>=<port>:<dataFile> [...]     e.g. Servers.exe inovar=5081:inovar.json
// <name> is a service class's name less "Service" (InovarService -> inovar).
using System;
using System.Linq;
using System.Net;
using System.Threading;

namespace Servers
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: Servers.exe <name>=<port>:<dataFile> [...]");
                return 2;
            }
            foreach (var arg in args)
            {
                var name = arg.Substring(0, arg.IndexOf('='));
                var rest = arg.Substring(name.Length + 1);
                var port = int.Parse(rest.Substring(0, rest.IndexOf(':')));
                Start(name, port, rest.Substring(rest.IndexOf(':') + 1));
                Console.WriteLine($"{name} listening on http://127.0.0.1:{port}/");
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>Starts the named service on the port with its data file (tests call this too).</summary>
        public static Service Start(string name, int port, string dataFile)
        {
            var type = typeof(Program).Assembly.GetTypes().FirstOrDefault(t => typeof(Service).IsAssignableFrom(t) && !t.IsAbstract
                && t.Name.Equals(name + "Service", StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException("no service " + name);
            var service = (Service)Activator.CreateInstance(type);
            service.DataFile = dataFile;
            service.Load();
            service.Listen(port);
            return service;
        }
    }

    /// <summary>One replacement service: reads its data file, then answers each request in turn.</summary>
    public abstract class Service : IDisposable
    {
        private HttpListener listener;

        public string DataFile { get; set; }

        /// <summary>Reads the data file.</summary>
        public abstract void Load();

        /// <summary>Answers one request (set the status, write the body).</summary>
        protected abstract void Handle(HttpListenerContext context);

        internal void Listen(int port)
        {
            listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (HttpListenerException) { return; }
                    catch (ObjectDisposedException) { return; }
                    lock (this)
                    {
                        try { Handle(context); }
                        catch (Exception e)
                        {
                            Console.Error.WriteLine(e);
                            try { context.Response.StatusCode = 500; } catch { }
                        }
                        finally { context.Response.Close(); }
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() => listener?.Close();
    }
}
