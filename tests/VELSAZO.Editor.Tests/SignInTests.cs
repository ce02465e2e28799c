/*
 * Runs the sign-in calls against the in-memory server on a free local port. Each test points
 * Config.Instance.LoginUrl at the server and restores it in finally. The second test points at a
 * port nothing listens on, to check that a failed request stores nothing.
 */
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using VELSAZO.Editor.Core;
using VELSAZO.Editor.Utils;
using Xunit;

namespace VELSAZO.Editor.Tests
{
    public class SignInTests
    {
        /// <summary>
        /// Binding port 0 lets the system pick a free port; the test reads the port number and
        /// releases it for the server to use.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void ProfileOfAQrSignInIsStored()
        {
            var loginUrl = Config.Instance.LoginUrl;
            Config.Instance.LoginUrl = $"http://localhost:{FreePort()}/";
            var server = new SignInServer.SignInServer(Config.Instance.LoginUrl);
            server.Start();
            try
            {
                // The QR flow in order: GetCode makes a guid, Scan stands in for the phone and
                // creates a user, and Polling then returns that user's id and key.
                var (_, code) = UrlHelp.Get($"{UrlHelp.BaseUrl}?class=WeChat&type=GetCode");
                var guid = JToken.Parse(code).Value<string>("guid");
                Assert.True(UrlHelp.Get($"{UrlHelp.BaseUrl}?class=WeChat&type=Scan&guid={guid}").Item1);
                var (_, polling) = UrlHelp.Get($"{UrlHelp.BaseUrl}?class=WeChat&type=Polling&guid={guid}");
                var user = JToken.Parse(polling).Value<JToken>("result");
                // GetUserInfo sends UserConfig's OpenKey, so the key must be set before the call,
                // or the server finds no signed-in user.
                UserConfig.Instance.OpenKey = user.Value<string>("open_key");

                Assert.True(UrlHelp.GetUserInfo(user.Value<int>("user_id")));
                Assert.Equal($"用户{user.Value<int>("user_id")}", UserConfig.Instance.Nickname);
                Assert.NotNull(UserConfig.Instance.Photo);
                // The server gives every user pack_day 0.
                Assert.Equal(0, UserConfig.Instance.PackDay);
            }
            finally
            {
                server.Stop();
                Config.Instance.LoginUrl = loginUrl;
                // Delete removes user.json and resets Instance, so later tests start signed out.
                UserConfig.Delete();
            }
        }

        [Fact]
        public void NothingIsStoredWhenTheServerIsAway()
        {
            var loginUrl = Config.Instance.LoginUrl;
            Config.Instance.LoginUrl = $"http://localhost:{FreePort()}/";
            try
            {
                UserConfig.Instance.Uid = 7;
                // Nothing listens on the port, so the connection fails and Get gives false.
                Assert.False(UrlHelp.Get(UrlHelp.BaseUrl).Item1);
                // The Uid of 7 makes GetUserInfo send a request; the request fails, so Nickname
                // stays null.
                Assert.False(UrlHelp.GetUserInfo());
                Assert.Null(UserConfig.Instance.Nickname);
            }
            finally
            {
                Config.Instance.LoginUrl = loginUrl;
                UserConfig.Delete();
            }
        }
    }
}
