using System;
using System.Windows;

namespace VELSAZO.Editor.ViewModels
{
    /// <summary>
    /// Short messages to the user, shown on the dispatcher whatever thread asks.
    /// </summary>
    public class ToastViewModel : IDisposable
    {
        private bool disposed;

        public void ShowSuccess(string message)
        {
            Show(message, MessageBoxImage.Information);
        }

        public void ShowError(string message)
        {
            Show(message, MessageBoxImage.Error);
        }

        public void ShowInformation(string message)
        {
            Show(message, MessageBoxImage.Information);
        }

        private void Show(string message, MessageBoxImage image)
        {
            if (disposed)
            {
                return;
            }
            Application.Current?.Dispatcher.Invoke(() => MessageBox.Show(Application.Current.MainWindow, message, "提示", MessageBoxButton.OK, image));
        }

        /// <summary>
        /// After it, no more messages are shown.
        /// </summary>
        public void Dispose()
        {
            disposed = true;
        }
    }
}
