// Replacement of the material catalogue server (gaia.example), which can't be had here: an HTTP
// server on 127.0.0.1 that serves the files of a folder by the request's path, 404 for anything
// else. It takes requests in proxy form too (GET http://host/path), so http_proxy pointed at it
// sends the program's fixed catalogue URL here.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CatalogServer
{
    public class Server : IDisposable
    {
        readonly TcpListener listener;
        readonly string root;

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        /// <summary>Starts serving the folder; port 0 takes a free one.</summary>
        public Server(string folder, int port)
        {
            root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(Accept);
        }

        async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(client));
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    var request = reader.ReadLine() ?? "";
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                    var parts = request.Split(' ');
                    var file = parts.Length >= 2 && (parts[0] == "GET" || parts[0] == "HEAD") ? Resolve(parts[1]) : null;
                    var body = file != null ? File.ReadAllBytes(file) : Encoding.ASCII.GetBytes("Not Found");
                    var head = (file != null ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found") +
                        "\r\nContent-Length: " + body.Length + "\r\nContent-Type: " + (file != null ? "application/octet-stream" : "text/plain") +
                        "\r\nConnection: close\r\n\r\n";
                    Console.WriteLine(request + " -> " + (file != null ? "200" : "404"));
                    stream.Write(Encoding.ASCII.GetBytes(head));
                    if (parts[0] == "GET") stream.Write(body);
                }
                catch (IOException) { }
            }
        }

        /// <summary>The file that a request target names inside the folder, or null.</summary>
        string Resolve(string target)
        {
            var path = Uri.TryCreate(target, UriKind.Absolute, out var uri) && uri.Scheme.StartsWith("http") ? uri.AbsolutePath : target.Split('?')[0];
            var full = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(path).TrimStart('/')));
            return full.StartsWith(root, StringComparison.Ordinal) && File.Exists(full) ? full : null;
        }

        public void Dispose() => listener.Stop();

        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            var folder = args.Length > 1 ? args[1] : Path.Combine("stubs", "catalog");
            using (var server = new Server(folder, port))
            {
                Console.WriteLine("Catalogue server on http://127.0.0.1:" + server.Port + "/ serving " + Path.GetFullPath(folder));
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
