// Stand-in for the MahApps.Metro window, which is not served here: a plain WPF window with the
// few settings that the editor's windows use, applied to the window's own style.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        private bool showTitleBar = true;
        private bool showCloseButton = true;

        /// <summary>
        /// Without the title bar the window has no border, so maximized it fills the screen.
        /// </summary>
        public bool ShowTitleBar
        {
            get => showTitleBar;
            set { showTitleBar = value; ApplyWindowStyle(); }
        }

        /// <summary>
        /// A plain window has no close button of its own to hide: without it the caption goes too.
        /// </summary>
        public bool ShowCloseButton
        {
            get => showCloseButton;
            set { showCloseButton = value; ApplyWindowStyle(); }
        }

        /// <summary>
        /// A topmost window stays over the taskbar when maximized.
        /// </summary>
        public bool IgnoreTaskbarOnMaximize
        {
            get => Topmost;
            set => Topmost = value;
        }

        private void ApplyWindowStyle()
        {
            WindowStyle = showTitleBar && showCloseButton ? WindowStyle.SingleBorderWindow : WindowStyle.None;
        }
    }
}
