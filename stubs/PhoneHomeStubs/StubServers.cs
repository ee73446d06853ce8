// Stand-in host: one HTTP listener on 127.0.0.1 for the console's REST service (under /console) and the vendor's
// servers, beside the SMTP stand-in. Not the real servers; see README.
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace PhoneHomeStubs
{
    public sealed class StubServers : IDisposable
    {
        private readonly HttpListener http = new HttpListener();
        private readonly ConsoleRestService console;
        private readonly SmtpServer smtp;

        public StubServers(int httpPort, int smtpPort, string consoleDataFile)
        {
            console = new ConsoleRestService(consoleDataFile);
            http.Prefixes.Add($"http://127.0.0.1:{httpPort}/");
            http.Start();
            smtp = new SmtpServer(smtpPort);
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (http.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await http.GetContextAsync();
                }
                catch (Exception) when (!http.IsListening)
                {
                    return;
                }

                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            (int status, string body) = path.StartsWith("/console/")
                ? console.Answer(context.Request, path.Substring("/console".Length))
                : VendorServers.Answer(context.Request, path);
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            http.Stop();
            smtp.Dispose();
        }
    }
}
