/*
 * Wraps WPF message boxes. Confirm asks yes or no and returns true only for Yes; Warning shows
 * text with an OK button.
 */
using System.Windows;

namespace VELSAZO.Editor.Utils
{
    public static class Msg
    {
        public static bool Confirm(string text)
        {
            return MessageBox.Show(text, "提示", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        public static void Warning(string text, string title)
        {
            MessageBox.Show(text, title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
