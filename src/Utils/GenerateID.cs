/*
 * Makes a new random id: a GUID written as 32 hex digits without hyphens.
 */
using System;

namespace VELSAZO.Editor.Utils
{
    public static class GenerateID
    {
        public static string Str()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
