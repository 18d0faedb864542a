using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using VPNMediator;

namespace appserver
{
    /// <summary>
    /// 程序入口：启动应用服务器的 HTTP 监听和 UDP 中介（Mediator）
    /// 用法：mono appserver.exe [httpPort] [udpPort]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            int httpPort = args.Length > 0 ? int.Parse(args[0]) : 8080;
            Mediator mediator = new Mediator();
            mediator.MediatorConnected += (s, e) => Console.WriteLine("MediatorConnected {0} -> {1}", e.Peer.FromID, e.Peer.ToID);
            mediator.MediatorExchange += (s, e) => Console.WriteLine("MediatorExchange {0} -> {1}", e.FromID, e.ToID);
            mediator.MediatorDisconnected += (s, e) => Console.WriteLine("MediatorDisconnected {0} -> {1}", e.FromID, e.ToID);
            if (args.Length > 1)
                mediator.Start(int.Parse(args[1]));
            else
                mediator.Start();

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + httpPort + "/");
            listener.Start();
            Console.CancelKeyPress += (s, e) => { mediator.Stop(); Environment.Exit(0); };
            Console.WriteLine("app server on http://127.0.0.1:{0}/, mediator on udp {1}", httpPort, mediator.Port);
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                // ctx is a fresh local in each loop pass, so each queued worker gets its own
                // request while GetContext blocks for the next one.
                ThreadPool.QueueUserWorkItem(_ => Answer(ctx));
            }
        }

        private static void Answer(HttpListenerContext ctx)
        {
            string body;
            using (StreamReader reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            byte[] answer = Encoding.UTF8.GetBytes(new json.common().getdata(body));
            ctx.Response.ContentType = "application/json; charset=utf-8";
            // The length is the encoded byte count, not the string length, because UTF-8 Chinese
            // text takes several bytes per character.
            ctx.Response.ContentLength64 = answer.Length;
            ctx.Response.OutputStream.Write(answer, 0, answer.Length);
            ctx.Response.Close();
        }
    }
}
