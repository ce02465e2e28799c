using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;
using VELSAZO.Editor.ViewModels;

namespace VELSAZO.Editor
{
    /// <summary>
    /// ExportWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ExportWindow : MetroWindow
    {

        public ExportWindow()
        {
            InitializeComponent();
            // Each window gets its own new ExportViewModel as its DataContext.
            DataContext = new ExportViewModel();
            // OK sets the view model's DialogResult; the window's follows, so ShowDialog returns it.
            ((ExportViewModel)DataContext).PropertyChanged += (s, e) => DialogResult = ((ExportViewModel)s).DialogResult;
        }

     
    }
}
