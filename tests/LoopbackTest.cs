using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.Win32;
using Xunit;
using Farm2TaskbarNotifier.Configuration;

// The tests share the registry and the endpoint fields, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Farm2TaskbarNotifier.Tests
{
    /// <summary>
    /// Points the endpoints at this machine's loopback and clears the registry key the tests
    /// write, before and after each test.
    /// </summary>
    public class LoopbackTest : IDisposable
    {
        public const string NotifKeyPath = @"Software\Farm2Desktop";

        public LoopbackTest()
        {
            string nowhere = "http://127.0.0.1:" + FreePort() + "/";
            NotifConfigurationConstants.prod_STATS_URL_HTTP = nowhere;
            NotifConfigurationConstants.prod_STATS_URL_HTTPS = nowhere;
            NotifConfigurationConstants.prod_elbURL_HTTP_PREFIX = nowhere + "v1/notifdata/?zid=";
            NotifConfigurationConstants.prod_elbURL_HTTPS_PREFIX = nowhere.Replace("http:", "https:") + "v1/notifdata/?zid=";
            Registry.CurrentUser.DeleteSubKeyTree(NotifKeyPath, false);
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(NotifKeyPath, false);
        }

        public static RegistryKey NotifKey()
        {
            return Registry.CurrentUser.CreateSubKey(NotifKeyPath);
        }

        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Listens on a loopback URL, answers the first request with the given body and gives
        /// back its method, URL and body, or "no request" when none comes in ten seconds.
        /// </summary>
        public static Task<string> AnswerOnce(string url, string answer)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(new Uri(url).GetLeftPart(UriPartial.Authority) + "/");
            listener.Start();
            return Task.Run(() =>
            {
                IAsyncResult pending = listener.BeginGetContext(null, null);
                if (!pending.AsyncWaitHandle.WaitOne(10000))
                {
                    listener.Close();
                    return "no request";
                }
                HttpListenerContext context = listener.EndGetContext(pending);
                string request = context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " " +
                    new StreamReader(context.Request.InputStream).ReadToEnd();
                byte[] body = System.Text.Encoding.UTF8.GetBytes(answer);
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
                listener.Close();
                return request;
            });
        }
    }
}
