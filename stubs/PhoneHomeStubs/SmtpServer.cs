// Stand-in for an SMTP server: greets with 220, answers HELO with 250.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace PhoneHomeStubs
{
    public sealed class SmtpServer : IDisposable
    {
        private readonly TcpListener listener;

        public SmtpServer(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }

                _ = Task.Run(() => Talk(client));
            }
        }

        private static void Talk(TcpClient client)
        {
            using (client)
            using (StreamReader reader = new StreamReader(client.GetStream()))
            using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
            {
                writer.WriteLine("220 stand-in SMTP ready");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Every command except HELO, including EHLO and QUIT, gets 502 here, and the
                    // connection stays open. A real SMTP server implements EHLO, MAIL, RCPT, DATA
                    // and QUIT.
                    writer.WriteLine(line.StartsWith("HELO ", StringComparison.OrdinalIgnoreCase) ? "250 hello " + line.Substring(5).Trim() : "502 not implemented");
                }
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
