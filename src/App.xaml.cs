/*
 * Sets up the FFmpeg library paths for the FFME media element and for FFMpegCore before any window
 * exists. On startup, a named mutex lets only one instance run. The first instance goes on with
 * normal startup and loads FFmpeg on a background task; if loading fails, it shows an error
 * through the dispatcher and shuts down. A later instance looks for a top-level window titled
 * "MainWindow", restores it, brings it to the front and exits. Unhandled exceptions in the app
 * domain are written to the console.
 */
using Unosquare.FFME;
using FFmpeg.AutoGen;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using VELSAZO.Editor.Common;
using VELSAZO.Editor.ViewModels;
using VELSAZO.Editor.Windows;

namespace VELSAZO.Editor
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Kept in a static field for the whole process, so the first instance holds the named
        /// mutex while it runs.
        /// </summary>
        private static Mutex mutex;

        /// <summary>
        /// A second instance uses these Win32 calls to restore the first instance's window and
        /// bring it to the front.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern bool ShowWindowAsync(int hWnd, int cmdShow);
        [DllImport("User32.dll")]
        public static extern int FindWindow(string lpClassName, string lpWindowName);
        [DllImport("User32.dll", EntryPoint = "SetForegroundWindow")]
        public static extern int SetForegroundWindow(int hwnd);

        public App()
        {
            // FFmpeg shared binaries are read from beside the executable, with the folder picked
            // by process bitness; a 64-bit process reads BaseDirectory\ffmpeg\x64.
            Library.FFmpegDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg", Environment.Is64BitProcess ? "x64" : "x86");
            Library.FFmpegLoadModeFlags = FFmpegLoadMode.FullFeatures;
            // Multithreaded WPF video is off whenever a debugger is attached when the app is
            // constructed.
            Library.EnableWpfMultiThreadedVideo = !Debugger.IsAttached;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            // FFMpegCore is pointed at the same folder, so both libraries take their binaries from
            // one place.
            FFMpegCore.GlobalFFOptions.Configure(new FFMpegCore.FFOptions { BinaryFolder = Library.FFmpegDirectory });
        }

        public static bool IsInDesignMode
        {
            // True when Current is not an App, as when a designer hosts the code, or when the WPF
            // design-mode default is true.
            get { return !(Current is App) || (bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue; }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // createdNew is true only for the first process to create the mutex. Only that process
            // goes on to start up.
            mutex = new Mutex(true, "VO.Editor",out bool createdNew);
            if (createdNew)
            {
                base.OnStartup(e);
                // Loading runs off the UI thread and is not awaited, so startup carries on while
                // the libraries load.
                _ = Task.Run(async () =>
                   {
                       try
                       {
                           await Library.LoadFFmpegAsync();
                       }
                       catch (Exception ex)
                       {
                           // The message box has to be shown on the UI thread; with no current
                           // application or dispatcher, the error is not shown.
                           if (Current?.Dispatcher is Dispatcher dispatcher)
                               await dispatcher.BeginInvoke(new Action(() =>
                           {
                               MessageBox.Show(MainWindow,
                                   $"Unable to Load FFmpeg Libraries from path:\r\n" +
                                   $"    {Library.FFmpegDirectory}\r\n" +
                                   $"Make sure the above folder contains FFmpeg shared binaries (dll files) " +
                                   $"for the applicantion's architecture ({(Environment.Is64BitProcess ? "64-bit" : "32-bit")})\r\n" +
                                   $"TIP: You can download builds from https://ffmpeg.zeranoe.com/builds/\r\n" +
                                   $"{ex.GetType().Name}: {ex.Message}\r\n\r\n" +
                                   $"Application will exit.",
                                   "FFmpeg Error", MessageBoxButton.OK, MessageBoxImage.Error);
                               Current?.Shutdown();
                           }));
                       }
                   });
                return;
            }

            // A null class name makes FindWindow match by window title alone; a result above zero
            // means a window was found.
            int handle = FindWindow(null, "MainWindow");
            if (handle > 0)
            {
                // A cmdShow of 1 (SW_SHOWNORMAL) restores the window if it is minimized.
                ShowWindowAsync(handle, cmdShow: 1);
                SetForegroundWindow(handle);
            }
            Environment.Exit(0);

           
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Thrown objects that are not Exception instances are ignored.
            if (!(e.ExceptionObject is Exception ex)) return;
            Console.WriteLine(ex);
        }
    }
}
