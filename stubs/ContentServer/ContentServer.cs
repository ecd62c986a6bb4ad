// Stand-in for the content server: serves the files of one folder over HTTP on 127.0.0.1, with
// 404 for what the folder lacks. The query string of a request is ignored.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ContentServer
{
    public class ContentServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _folder;

        private ContentServer(string folder, int port)
        {
            _folder = Path.GetFullPath(folder);
            Url = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(Url);
        }

        /// <summary>
        /// The address to set as the content URL, ending in a slash.
        /// </summary>
        public string Url { get; }

        /// <summary>
        /// The packages folder that this program's build makes.
        /// </summary>
        public static string BuiltPackages => Path.Combine(AppContext.BaseDirectory, "packages");

        /// <summary>
        /// Serves the folder on a free port.
        /// </summary>
        public static ContentServer Start(string folder)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var server = new ContentServer(folder, port);
            server._listener.Start();
            Task.Run(server.Serve);
            return server;
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }

                var path = Path.Combine(_folder, Path.GetFileName(context.Request.Url.AbsolutePath));
                using (var response = context.Response)
                {
                    if (!File.Exists(path))
                    {
                        response.StatusCode = 404;
                        continue;
                    }

                    var bytes = File.ReadAllBytes(path);
                    response.ContentLength64 = bytes.Length;
                    await response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                }
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }
    }
}
