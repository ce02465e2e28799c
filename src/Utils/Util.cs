/*
 * Parses a WIDTHxHEIGHT size string into two integers; text without an x, or with parts that are
 * not numbers, throws.
 */
namespace VELSAZO.Editor.Utils
{
    public static class Util
    {
        /// <summary>
        /// "1920x1080" gives (1920, 1080).
        /// </summary>
        public static (int, int) ToSize(string size)
        {
            var parts = size.Split('x');
            return (int.Parse(parts[0]), int.Parse(parts[1]));
        }
    }
}
