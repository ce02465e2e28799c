using System;
using System.IO;
using Newtonsoft.Json;

namespace VELSAZO.Editor.Core
{
    /// <summary>
    /// Reads and writes the program's JSON files, which lie beside the program.
    /// </summary>
    internal static class JsonStore
    {
        public static string PathOf(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
        }

        /// <summary>
        /// A file that is not there yet gives a new T.
        /// </summary>
        public static T Load<T>(string name) where T : new()
        {
            var path = PathOf(name);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) ?? new T() : new T();
        }

        public static void Save<T>(string name, T value)
        {
            File.WriteAllText(PathOf(name), JsonConvert.SerializeObject(value, Formatting.Indented));
        }
    }
}
