// Stand-in for the vendor's download server (https://www.vendor.example/download/setup/), which can't be had
// here: serves the files of one folder over HTTP on this machine, for privoNix's download step.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace DownloadServer
{
    public class FileServer
    {
        private readonly HttpListener m_Listener = new HttpListener();
        private readonly string m_Folder;

        // prefix e.g. "http://127.0.0.1:8765/download/setup/"
        public FileServer(string folder, string prefix)
        {
            m_Folder = folder;
            m_Listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            m_Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            m_Listener.Stop();
        }

        private void Serve()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = m_Listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string path = Path.Combine(m_Folder, Path.GetFileName(context.Request.Url.LocalPath));
                if (File.Exists(path))
                {
                    byte[] data = File.ReadAllBytes(path);
                    context.Response.ContentType = "application/octet-stream";
                    context.Response.OutputStream.Write(data, 0, data.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: DownloadServer.exe <folder> [prefix, default http://127.0.0.1:8765/download/setup/]");
                return;
            }
            var server = new FileServer(args[0], args.Length > 1 ? args[1] : "http://127.0.0.1:8765/download/setup/");
            server.Start();
            Console.WriteLine("serving " + args[0] + "; Enter stops");
            Console.ReadLine();
            server.Stop();
        }
    }
}
