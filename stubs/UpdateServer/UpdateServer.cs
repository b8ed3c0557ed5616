// Stand-in for the update file server, the APM log server and the HTTP-DNS server.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public static class UpdateServer
{
    public static HttpListener Start(int port, string folder)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        var root = Path.GetFullPath(folder);
        var thread = new Thread(() => Loop(listener, root));
        thread.IsBackground = true;
        thread.Start();
        return listener;
    }

    static void Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("usage: UpdateServer PORT FOLDER");
            return;
        }
        Start(int.Parse(args[0]), args[1]);
        Console.WriteLine("[Server] listening on http://127.0.0.1:" + args[0] + "/ serving " + Path.GetFullPath(args[1]));
        Thread.Sleep(Timeout.Infinite);
    }

    static void Loop(HttpListener listener, string root)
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
                return;
            }
            ThreadPool.QueueUserWorkItem(_ => Handle(context, root));
        }
    }

    static void Handle(HttpListenerContext context, string root)
    {
        try
        {
            var request = context.Request;
            var path = Uri.UnescapeDataString(request.Url.AbsolutePath);
            byte[] body;
            int status = 200;
            if (request.HttpMethod == "POST")
            {
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    Console.WriteLine("[APM] " + reader.ReadToEnd());
                }
                body = new byte[0];
            }
            else if (path == "/d")
            {
                body = Encoding.UTF8.GetBytes(Resolve(request.QueryString["dn"]));
                Console.WriteLine("[Server] GET " + path + "?dn=" + request.QueryString["dn"] + " 200");
            }
            else
            {
                var file = Path.GetFullPath(Path.Combine(root, path.TrimStart('/')));
                bool inside = file.StartsWith(root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
                if (inside && File.Exists(file))
                {
                    body = File.ReadAllBytes(file);
                }
                else
                {
                    body = new byte[0];
                    status = 404;
                }
                Console.WriteLine("[Server] GET " + path + " " + status);
            }
            context.Response.StatusCode = status;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
        catch (Exception)
        {
        }
    }

    static string Resolve(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return "";
        }
        try
        {
            var sb = new StringBuilder();
            foreach (var address in Dns.GetHostAddresses(name))
            {
                if (address.AddressFamily == AddressFamily.InterNetwork)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(';');
                    }
                    sb.Append(address.ToString());
                }
            }
            return sb.ToString();
        }
        catch (Exception)
        {
            return "";
        }
    }
}
