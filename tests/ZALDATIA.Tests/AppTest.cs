using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.Phone.Testing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZALDATIA.Tests
{
    /// <summary>
    /// An app test: the server stand-in in-process on a free port with empty state, the app pointed at it with no
    /// cookies and no session left from another test, and the device that launches and drives the app.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        /// <summary>The app's isolated storage (cookies, logs) of this test run lives in a folder of its own.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void OwnStorage()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "zaldatia-tests-" + Environment.ProcessId));
        }

        protected readonly Device Phone = new Device();
        readonly WebApplication server;

        protected AppTest()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            server = ZALDATIA.Server.Program.Start("http://127.0.0.1:" + port);
            SystemConfig.data["service_url"] = "127.0.0.1:" + port;
            var store = IsolatedStorageFile.GetUserStoreForApplication();
            if (store.FileExists("cookie")) store.DeleteFile("cookie");
            Utils.session("User", null);
        }

        protected void Launch()
        {
            Phone.Launch(typeof(App).Assembly);
        }

        /// <summary>Another person's phone, straight to the server: the reply's data.</summary>
        protected static Dictionary<string, object> Call(string query)
        {
            using (var http = new HttpClient())
                return ((Dictionary<string, object>)Utils.json_decode(
                    http.GetStringAsync("http://" + SystemConfig.data["service_url"] + "/?" + query).Result))["data"] as Dictionary<string, object>;
        }

        /// <summary>
        /// Points the app at a listener of the test's own, for the cases the server stand-in cannot give: each request
        /// (its head) is answered with what answer makes of it. The test stops the listener it gets.
        /// </summary>
        protected static TcpListener OwnServer(Func<string, string> answer)
        {
            var own = new TcpListener(IPAddress.Loopback, 0);
            own.Start();
            SystemConfig.data["service_url"] = "127.0.0.1:" + ((IPEndPoint)own.LocalEndpoint).Port;
            new Thread(() =>
            {
                try
                {
                    while (true)
                        using (var client = own.AcceptTcpClient())
                        {
                            var stream = client.GetStream();
                            var request = "";
                            var buffer = new byte[4096];
                            while (!request.Contains("\r\n\r\n"))
                                request += Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
                            var reply = Encoding.UTF8.GetBytes(answer(request));
                            stream.Write(reply, 0, reply.Length);
                        }
                }
                catch (SocketException) { }
            }) { IsBackground = true }.Start();
            return own;
        }

        /// <summary>Points the app at a port where nothing listens; returns the address it had.</summary>
        protected static string OutOfReach()
        {
            string url = (string)SystemConfig.data["service_url"];
            var dead = new TcpListener(IPAddress.Loopback, 0);
            dead.Start();
            SystemConfig.data["service_url"] = "127.0.0.1:" + ((IPEndPoint)dead.LocalEndpoint).Port;
            dead.Stop();
            return url;
        }

        protected static string Reply(string status, string body)
        {
            return "HTTP/1.1 " + status + "\r\nContent-Length: " + Encoding.UTF8.GetByteCount(body) + "\r\nConnection: close\r\n\r\n" + body;
        }

        /// <summary>Each account's session, by nickname.</summary>
        protected readonly Dictionary<string, string> sess = new Dictionary<string, string>();

        /// <summary>An account made by another person's phone, with the password secret1; returns its id.</summary>
        protected string Account(string nick)
        {
            var d = Call("do=regSiteUser&name=" + nick + "@b.com&pwd=secret1&nickName=" + nick + "&sex=1");
            sess[nick] = (string)d["sessID"];
            return (string)d["userID"];
        }

        /// <summary>From the login page (the first launch, else after logging out of the main page) to the main page.</summary>
        protected void SignIn(string nick)
        {
            if (Phone.App == null) Launch();
            else Phone.Tap("注销");
            WaitFor(typeof(ZALDATIA.Pages.Index));
            Phone.Type("txtLoginEmail", nick + "@b.com");
            Phone.Type("txtLoginPwd", "secret1");
            Phone.Tap("btnLogin");
            WaitFor("隐私声明");
            Phone.Tap("确定");
            WaitFor(typeof(ZALDATIA.Pages.Main.Index));
        }

        /// <summary>Registers on the login page's register tab and closes the privacy notice: the main page.</summary>
        protected void SignUp(string email = "me@b.com", string nick = "阿明", bool allowLocation = true)
        {
            Launch();
            WaitFor(typeof(ZALDATIA.Pages.Index));
            Phone.Pivot(1);
            Phone.Type("txtRegisterEmail", email);
            Phone.Type("txtRegisterPwd", "secret1");
            Phone.Type("txtRegisterNickname", nick);
            Phone.Tap("btnRegiester");
            WaitFor("隐私声明");
            if (!allowLocation) Phone.Tap("checkBoxPrivacy");
            Phone.Tap("确定");
            WaitFor(typeof(ZALDATIA.Pages.Main.Index));
        }

        /// <summary>Runs the app until the page of that type is shown.</summary>
        protected void WaitFor(Type page)
        {
            Assert.True(Phone.RunUntil(() => Phone.CurrentPage != null && Phone.CurrentPage.GetType() == page), Phone.Screen());
        }

        /// <summary>Runs the app until the screen shows the text.</summary>
        protected void WaitFor(string text)
        {
            Assert.True(Phone.RunUntil(() => Phone.Shows(text)), Phone.Screen());
        }

        public void Dispose()
        {
            server.StopAsync().Wait();
        }
    }
}
