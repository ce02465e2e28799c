/*
 * Code-behind for the VIP window. It only loads its XAML layout and sets nothing else up here.
 */
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;
using VELSAZO.Editor.ViewModels;

namespace VELSAZO.Editor.Windows
{
    /// <summary>
    /// VipWindow.xaml 的交互逻辑
    /// </summary>
    public partial class VipWindow : MetroWindow
    {
        public VipWindow()
        {
            InitializeComponent();
        }
    }
}
