// Stand-in for the web servers the command-line jobs call, which can't be reached here. On
// 127.0.0.1 it answers as
//  - the linked-data label services (id.loc.gov): /authorities/<vocabulary>/label/<heading> is sent
//    on (302) to /authorities/<vocabulary>/<id> when labels.txt knows the heading, else 404;
//  - the sites of a record's links: any other path is a file under the root folder (200 or 404).
// A plain socket, since HttpListener fails under Mono once the code page provider is registered.
// Start: mono LocalWeb.exe [port (8790)] [root folder (.)] [labels file (labels.txt beside it)]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LocalWeb
{
    public class Server
    {
        private readonly TcpListener m_Listener;
        private readonly string m_Root;
        private readonly Dictionary<string, string> m_Labels = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> m_Ids = new HashSet<string>();

        public string Address { get; }

        public Server(int port, string root, string labels)
        {
            m_Root = Path.GetFullPath(root);
            foreach (string line in File.ReadAllLines(labels, Encoding.UTF8))
            {
                string[] p = line.Split('\t');
                if (line.StartsWith("#") || p.Length < 3)
                    continue;
                m_Labels["/authorities/" + p[0] + "/label/" + p[1]] = "/authorities/" + p[0] + "/" + p[2];
                m_Ids.Add("/authorities/" + p[0] + "/" + p[2]);
            }
            m_Listener = new TcpListener(IPAddress.Loopback, port);
            m_Listener.Start();
            Address = "http://127.0.0.1:" + ((IPEndPoint)m_Listener.LocalEndpoint).Port;
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            m_Listener.Stop();
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = m_Listener.AcceptTcpClient(); }
                catch { return; }
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string[] request = (reader.ReadLine() ?? "").Split(' ');
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                    if (request.Length < 2)
                        continue;
                    string path = Uri.UnescapeDataString(request[1].Split('?')[0]);
                    string status = "404 Not Found", extra = "";
                    byte[] body = new byte[0];
                    string file = Path.GetFullPath(Path.Combine(m_Root, path.TrimStart('/')));
                    if (m_Labels.ContainsKey(path))
                    {
                        status = "302 Found";
                        extra = "Location: " + Address + m_Labels[path] + "\r\n";
                    }
                    else if (m_Ids.Contains(path))
                    {
                        status = "200 OK";
                        body = Encoding.UTF8.GetBytes(Address + path);
                    }
                    else if (file.StartsWith(m_Root) && File.Exists(file))
                    {
                        status = "200 OK";
                        body = File.ReadAllBytes(file);
                    }
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\n" + extra + "Content-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    if (request[0] != "HEAD")
                        stream.Write(body, 0, body.Length);
                }
            }
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8790;
            string root = args.Length > 1 ? args[1] : ".";
            string labels = args.Length > 2 ? args[2] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "labels.txt");
            Server s = new Server(port, root, labels);
            Console.WriteLine("Serving " + Path.GetFullPath(root) + " and the label service at " + s.Address + " (Enter stops).");
            // With no console (started in the background) it serves until killed.
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            s.Stop();
        }
    }
}
