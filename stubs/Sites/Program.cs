// Stand-in for the classified sites and the app's stock server, which can't be reached here.
// A small HTTP server on 127.0.0.1: for /host/path it serves the file DIR/host/path (DIR/host/index.html
// where the path is a folder) from the folder named on the command line. The query is not part of the
// file name, and empty path segments (a//b) count as one '/'. Answers gzip-encoded when the request accepts gzip.
// Usage: dotnet run --project stubs/Sites -- DIR [PORT]     (PORT 8085 unless given)
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading.Tasks;

namespace Sites
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: Sites DIR [PORT]");
                return;
            }
            int port = 8085;
            if (args.Length > 1)
            {
                int.TryParse(args[1], out port);
            }
            HttpListener listener = Start(args[0], port);
            Console.WriteLine("serving " + Path.GetFullPath(args[0]) + " at http://127.0.0.1:" + port + "/");
            Task.Delay(-1).Wait();
        }

        public static HttpListener Start(string dir, int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            string root = Path.GetFullPath(dir);
            Task.Run(() => Serve(listener, root));
            return listener;
        }

        static void Serve(HttpListener listener, string root)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                Answer(context, root);
            }
        }

        public static string FileFor(string root, string rawPath)
        {
            string path = rawPath;
            int inx = path.IndexOf('?');
            if (inx >= 0)
            {
                path = path.Substring(0, inx);
            }
            string[] segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            string file = root;
            foreach (string segment in segments)
            {
                string name = Uri.UnescapeDataString(segment);
                if (name == ".." || name == "." || name.Contains('/') || name.Contains('\\'))
                {
                    return null;
                }
                file = Path.Combine(file, name);
            }
            if (Directory.Exists(file))
            {
                file = Path.Combine(file, "index.html");
            }
            return file;
        }

        static void Answer(HttpListenerContext context, string root)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string file = FileFor(root, context.Request.RawUrl);
                Console.WriteLine(context.Request.HttpMethod + " " + context.Request.RawUrl + " -> " + (file != null && File.Exists(file) ? file : "404"));
                if (file == null || !File.Exists(file))
                {
                    response.StatusCode = 404;
                    return;
                }

                byte[] body = File.ReadAllBytes(file);
                string accept = context.Request.Headers["Accept-Encoding"];
                if (accept != null && accept.Contains("gzip"))
                {
                    var packed = new MemoryStream();
                    using (var gzip = new GZipStream(packed, CompressionMode.Compress, true))
                    {
                        gzip.Write(body, 0, body.Length);
                    }
                    body = packed.ToArray();
                    response.AddHeader("Content-Encoding", "gzip");
                }
                response.ContentType = file.EndsWith(".json") ? "application/json" : "text/html; charset=utf-8";
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }
    }
}
