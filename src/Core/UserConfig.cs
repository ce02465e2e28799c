/*
 * Keeps the signed-in user's identity and profile in one shared Instance, loaded from user.json
 * when the class is first used. Setters change only memory until Save writes Instance back, and
 * Delete removes the file and swaps in an empty object.
 */
using System.IO;

namespace VELSAZO.Editor.Core
{
    /// <summary>
    /// The signed-in user, kept until logout.
    /// </summary>
    public class UserConfig
    {
        private const string FileName = "user.json";

        public static UserConfig Instance { get; private set; } = JsonStore.Load<UserConfig>(FileName);

        public int? Uid { get; set; }

        public string OpenKey { get; set; }

        public string Photo { get; set; }

        public string Nickname { get; set; }

        public int? PackDay { get; set; }

        public static void Save()
        {
            JsonStore.Save(FileName, Instance);
        }

        public static void Delete()
        {
            File.Delete(JsonStore.PathOf(FileName));
            Instance = new UserConfig();
        }
    }
}
