/*
 * Adds an ordinal, culture-independent substring test to strings; a null text or value throws.
 */
using System;

namespace VELSAZO.Editor.Common
{
    public static class StringExtensions
    {
        public static bool ContainsOrdinal(this string text, string value)
        {
            return text.IndexOf(value, StringComparison.Ordinal) >= 0;
        }
    }
}
