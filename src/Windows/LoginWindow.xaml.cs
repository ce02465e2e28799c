/*
 * Code-behind for the login window. It only loads its XAML layout and sets up nothing else in
 * code.
 */
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;
using VELSAZO.Editor.ViewModels;

namespace VELSAZO.Editor.Windows
{
    /// <summary>
    /// LoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoginWindow : MetroWindow
    {
        public LoginWindow()
        {
            InitializeComponent();
        }
    }
}
