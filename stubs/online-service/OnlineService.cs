// Replacement for the vendor's online service: a tiny HTTP server on 127.0.0.1 that answers the
// studio's client-online call from service.json and records each call it gets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace OnlineService
{
    public static class OnlineService
    {
        /// <summary>"status=... version=..." for each client-online call, oldest first.</summary>
        public static readonly List<string> client_online_calls = new List<string>();

        /// <summary>Usage: OnlineService.exe port</summary>
        static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            Start(port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "service.json"));
            Console.WriteLine("online service on http://127.0.0.1:{0}/api/", port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Serves http://127.0.0.1:port/api/ on a background thread; data_file is read per request.</summary>
        public static HttpListener Start(int port, string data_file)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/api/", port));
            listener.Start();
            Thread serve = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        Serve(listener.GetContext(), data_file);
                    }
                    catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                    {
                        break;
                    }
                }
            });
            serve.IsBackground = true;
            serve.Start();
            return listener;
        }

        static void Serve(HttpListenerContext context, string data_file)
        {
            string body;
            if (context.Request.Url.AbsolutePath == "/api/client_online")
            {
                string call = string.Format("status={0} version={1}", context.Request.QueryString["status"], context.Request.QueryString["version"]);
                lock (client_online_calls)
                {
                    client_online_calls.Add(call);
                }
                Console.WriteLine("client online: " + call);
                context.Response.ContentType = "application/json";
                // Every client_online call gets the same reply, the file's current text, whatever
                // status and version it sends; the pair is only recorded.
                body = File.ReadAllText(data_file);
            }
            else
            {
                context.Response.ContentType = "text/html";
                body = "<html><body>" + WebUtility.HtmlEncode(context.Request.Url.AbsolutePath) + "</body></html>";
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
