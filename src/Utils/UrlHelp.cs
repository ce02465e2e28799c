/*
 * Talks to the sign-in server at Config's LoginUrl through one shared HttpClient with a 10-second
 * timeout. Get blocks on the async calls and turns every failure into (false, null), so callers
 * branch on the flag alone. GetUserInfo builds on Get to fetch the profile and write it into
 * UserConfig, saving to disk on success.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using Newtonsoft.Json.Linq;
using VELSAZO.Editor.Core;

namespace VELSAZO.Editor.Utils
{
    /// <summary>
    /// Requests to the sign-in server.
    /// </summary>
    public static class UrlHelp
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        /// <summary>
        /// Read on every use, so setting Config.Instance.LoginUrl sends every later request to the
        /// new address, as the tests do.
        /// </summary>
        public static string BaseUrl => Config.Instance.LoginUrl;

        public const string SoftType = "editor";

        public const string Packagename = "VELSAZO.Editor";

        /// <summary>
        /// The MAC address of this machine's first working network card.
        /// </summary>
        public static string MacId { get; } = NetworkInterface.GetAllNetworkInterfaces()
            .Where(o => o.OperationalStatus == OperationalStatus.Up && o.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .Select(o => o.GetPhysicalAddress().ToString())
            .FirstOrDefault() ?? "";

        /// <summary>
        /// False, and no text, when the server cannot be reached or answers an error.
        /// </summary>
        public static (bool, string) Get(string url)
        {
            try
            {
                // GetResult makes the call synchronous; a timeout or a refused connection throws
                // and lands in the catch below.
                using (var response = client.GetAsync(url).GetAwaiter().GetResult())
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        return (false, null);
                    }
                    return (true, response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
                }
            }
            catch (Exception)
            {
                return (false, null);
            }
        }

        public static bool GetUserInfo()
        {
            // With no stored Uid the pattern fails, and false returns without sending any request.
            return UserConfig.Instance.Uid is int uid && GetUserInfo(uid);
        }

        /// <summary>
        /// Stores the user's nickname, photo and membership days in UserConfig.
        /// </summary>
        public static bool GetUserInfo(int uid)
        {
            // OpenKey goes into the query unescaped, as it stands; a null key gives an empty
            // open_key value.
            var (success, result) = Get($"{BaseUrl}?class=User&type=GetUserInfo&token=YOUR_API_TOKEN&soft_type={SoftType}&user_id={uid}&open_key={UserConfig.Instance.OpenKey}");
            if (!success)
            {
                return false;
            }
            try
            {
                var json = JToken.Parse(result);
                // The server reports failure in the body, so a successful HTTP reply still needs
                // its success flag checked.
                if (!json.Value<bool>("success"))
                {
                    return false;
                }
                var user = json.Value<JToken>("result");
                UserConfig.Instance.Nickname = user.Value<string>("nickname");
                UserConfig.Instance.Photo = user.Value<string>("photo");
                // Reading into int? turns a missing or null pack_day into null instead of
                // throwing.
                UserConfig.Instance.PackDay = user.Value<int?>("pack_day");
                // The file is written only after all three fields are set from the reply.
                UserConfig.Save();
                return true;
            }
            catch (Exception)
            {
                // Malformed JSON, or a result that is not an object, ends here as false.
                return false;
            }
        }
    }
}
