// Stand-in for the product's sign-in server, which is not to be had: it answers the editor's
// requests from memory. A text message is its console; a phone scanning a QR code is the request
// ?class=WeChat&type=Scan&guid=..; every user is unpaid.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace SignInServer
{
    public class SignInServer
    {
        private class User
        {
            public int Id;
            public string OpenKey;
            public string Phone;
        }

        // A 1x1 white PNG: the QR code's and the photos' blank placeholder.
        private static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg==");

        private readonly HttpListener listener = new HttpListener();
        private readonly string prefix;
        private readonly Random random = new Random();
        private readonly List<User> users = new List<User>();
        private readonly Dictionary<string, string> codes = new Dictionary<string, string>();
        private readonly Dictionary<string, User> scans = new Dictionary<string, User>();

        public SignInServer(string prefix)
        {
            this.prefix = prefix;
            listener.Prefixes.Add(prefix);
        }

        public static void Main(string[] args)
        {
            var server = new SignInServer(args.Length > 0 ? args[0] : "http://localhost:5290/");
            server.Start();
            Console.WriteLine($"Sign-in stand-in listening on {server.prefix}");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        Answer(listener.GetContext());
                    }
                    catch (HttpListenerException)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void Answer(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            var response = context.Response;
            if (context.Request.Url.AbsolutePath.EndsWith(".png"))
            {
                response.ContentType = "image/png";
                response.OutputStream.Write(BlankPng, 0, BlankPng.Length);
                response.Close();
                return;
            }
            object result;
            lock (users)
            {
                result = Result(query["class"] + "/" + query["type"], query);
            }
            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result ?? new { success = false, result = "unknown request" }));
            response.ContentType = "application/json; charset=utf-8";
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        private object Result(string request, System.Collections.Specialized.NameValueCollection query)
        {
            switch (request)
            {
                case "Sms/getMsm":
                    codes[query["phone"]] = random.Next(100000, 1000000).ToString();
                    Console.WriteLine($"Text message to {query["phone"]}: your code is {codes[query["phone"]]}");
                    return new { success = true, result = "sent" };
                case "Sms/checkCode":
                    return new { success = true, result = CheckCode(query["phone"], query["code"], query["user_id"]) };
                case "WeChat/GetCode":
                    var guid = Guid.NewGuid().ToString("N");
                    scans[guid] = null;
                    return new { success = true, result = $"{prefix}qr.png?guid={guid}", guid };
                case "WeChat/Scan":
                    if (!scans.ContainsKey(query["guid"] ?? "")) return null;
                    scans[query["guid"]] = NewUser(null);
                    return new { success = true, result = "scanned" };
                case "WeChat/Polling":
                    if (!scans.TryGetValue(query["guid"] ?? "", out var user)) return null;
                    if (user == null) return new { success = true, result = new { status = "wait" } };
                    return new { success = true, result = new { status = "success", user_id = user.Id, open_key = user.OpenKey, phone = user.Phone ?? "" } };
                case "WeChat/Logout":
                case "System/LoginStatistics":
                    return new { success = true, result = "ok" };
                case "User/GetUserInfo":
                    var signedIn = users.FirstOrDefault(o => o.Id.ToString() == query["user_id"] && o.OpenKey == query["open_key"]);
                    if (signedIn == null) return new { success = false, result = "not signed in" };
                    return new { success = true, result = new { nickname = $"用户{signedIn.Id}", photo = $"{prefix}photo.png", pack_day = 0 } };
                default:
                    return null;
            }
        }

        /// <summary>
        /// A user_id above 0 (a QR sign-in without a phone) gets the phone bound; otherwise the
        /// phone's user signs in, new if need be.
        /// </summary>
        private object CheckCode(string phone, string code, string userId)
        {
            if (phone == null || !codes.TryGetValue(phone, out var sent) || sent != code)
            {
                return new { status = false, error_msg = "验证码错误" };
            }
            codes.Remove(phone);
            int.TryParse(userId, out var id);
            var user = id > 0 ? users.FirstOrDefault(o => o.Id == id) : users.FirstOrDefault(o => o.Phone == phone);
            if (user == null)
            {
                user = NewUser(phone);
            }
            user.Phone = phone;
            return new { status = true, user_id = user.Id, open_key = user.OpenKey };
        }

        private User NewUser(string phone)
        {
            var user = new User { Id = users.Count + 1, OpenKey = Guid.NewGuid().ToString("N"), Phone = phone };
            users.Add(user);
            return user;
        }
    }
}
