using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using Mono.Data.Sqlite;
using Xunit;

namespace IntegracoesDeDados.Tests
{
    /// <summary>Starts the example host on a free loopback port over a copy of its site folder whose
    /// Web.config names a SQLite file of this run.</summary>
    public class HostFixture : IDisposable
    {
        private readonly Process process;
        public readonly string SiteDir;
        public readonly string DataFile;
        public readonly HttpClient Client;

        public HostFixture() : this(null) { }

        /// <summary>As above; <paramref name="configure"/> may change the site's Web.config before the host starts.</summary>
        protected HostFixture(Action<XDocument> configure)
        {
            var hostDir = typeof(HostFixture).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "WebHostDir").Value;
            SiteDir = Path.Combine(Path.GetTempPath(), "integracoes-site-" + Guid.NewGuid().ToString("N"));
            Copy(Path.Combine(hostDir, "site"), SiteDir);
            DataFile = Path.Combine(SiteDir, "App_Data", "test.db");
            var config = XDocument.Load(Path.Combine(SiteDir, "Web.config"));
            config.Descendants("add").First(e => (string)e.Attribute("key") == "HostDataFile").SetAttributeValue("value", DataFile);
            configure?.Invoke(config);
            config.Save(Path.Combine(SiteDir, "Web.config"));

            var port = FreePort();
            process = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(hostDir, "WebHost.exe")}\" {port} \"{SiteDir}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            var line = process.StandardOutput.ReadLine();
            Assert.StartsWith("listening", line);
            Client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/"), Timeout = TimeSpan.FromMinutes(2) };
        }

        public string Get(string path, bool ajax = false)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            if (ajax)
                request.Headers.Add("X-Requested-With", "XMLHttpRequest");
            var response = Client.SendAsync(request).Result;
            var body = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, $"{path}: {(int)response.StatusCode} {body}");
            return body;
        }

        public string Post(string path, params (string Name, string Value)[] form)
        {
            var content = new FormUrlEncodedContent(form.Select(f => new System.Collections.Generic.KeyValuePair<string, string>(f.Name, f.Value)));
            var response = Client.PostAsync(path, content).Result;
            var body = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, $"{path}: {(int)response.StatusCode} {body}");
            return body;
        }

        /// <summary>What a person does on a page (page.js, in jsdom): loads it with its scripts, clicks
        /// the boxes whose data-item-id is given, submits its form; answers, as JSON, the paths the page
        /// called, what it shows and the error that stopped its script.</summary>
        public string Page(string path, params string[] clicks)
        {
            var script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../page.js");
            using (var node = Process.Start(new ProcessStartInfo("node", $"\"{script}\" {Client.BaseAddress} \"{path}\" {string.Join(" ", clicks.Select(c => $"\"{c}\""))}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            }))
            {
                var output = node.StandardOutput.ReadToEnd();
                node.WaitForExit();
                return output;
            }
        }

        /// <summary>Starts a replacement server (stubs/Servers) on a free loopback port with its data
        /// file; answers its address.</summary>
        public static string StartServer(string name, string dataFile, out Servers.Service service)
        {
            var port = FreePort();
            service = Servers.Program.Start(name, port, dataFile);
            return $"http://127.0.0.1:{port}/";
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Runs SQL on the host's data file, as a person filling the host's tables would.</summary>
        public void Sql(string sql)
        {
            using (var connection = new SqliteConnection("Data Source=" + DataFile))
            {
                connection.Open();
                using (var command = new SqliteCommand(sql, connection))
                    command.ExecuteNonQuery();
            }
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (var dir in Directory.GetDirectories(from))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        public void Dispose()
        {
            Client.Dispose();
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit();
            try { Directory.Delete(SiteDir, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<HostFixture> { }
}
