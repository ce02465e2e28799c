/*
 * Code-behind for the editor's main window. It takes its RootViewModel from the DataContext set in
 * XAML and passes control events to the view model's commands: window resize, the position
 * slider's value and key events, timeline mouse-up and word selection. When a timeline drag ends,
 * the item's position and size are written back into its Entry. Media close and stop events clear
 * the view model's playing flag. A fullscreen toggle hides the timeline, options column and
 * borders, saving their sizes so they can be restored.
 */
using MahApps.Metro.Controls;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Shapes;
using Unosquare.FFME;
using Unosquare.FFME.Common;
using System.Windows.Controls.Primitives;
using VELSAZO.Editor.Common;
using VELSAZO.Editor.Controls;
using VELSAZO.Editor.Core;
using VELSAZO.Editor.Entities;
using VELSAZO.Editor.ViewModels;
using Rectangle = System.Windows.Shapes.Rectangle; 
using System.ComponentModel;
using NAudio.Wave;
using FFmpeg.NET;
using System.Runtime.CompilerServices;

namespace VELSAZO.Editor
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        private readonly ViewModels.RootViewModel vm;
        public MainWindow()
        {
            InitializeComponent();
            // DataContext must already be a RootViewModel once InitializeComponent returns, or
            // this cast throws.
            vm = (ViewModels.RootViewModel)DataContext;
            InitializeMediaEvents();
        }

        private void OnMediaFFmpegMessageLogged(object sender, MediaLogMessageEventArgs e)
        {
            if (e.MessageType != MediaLogMessageType.Warning && e.MessageType != MediaLogMessageType.Error)
                return;
            if (!string.IsNullOrWhiteSpace(e.Message)&&e.Message.ContainsOrdinal("Using non-standard frame rate"))
                return;

        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        #region Events that the view model's commands take

        private void MetroWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only width changes rescale the timeline, and the command receives the new window
            // width.
            if (e.WidthChanged) vm.TimeLine100Command.Execute(e.NewSize.Width);
        }

        private void Mpos_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The whole event args are passed on, so the command can read both the old and the new
            // value.
            vm.PsValueChangedCommand.Execute(e);
        }

        private void Mpos_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            vm.PsPreviewKeyDownCommand.Execute();
        }

        private void Mpos_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            vm.PsPreviewKeyUpCommand.Execute();
        }

        private void Timeline_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            vm.TlPreviewMouseUpCommand.Execute();
        }

        private void Words_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            vm.SelectionChangedCommand.Execute(e);
        }

        /// <summary>
        /// A clip moved or resized on the timeline gets its new Start, and In or Out from the edge
        /// that was dragged; then the item follows its entry again.
        /// </summary>
        private void Timeline_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            var thumb = e.OriginalSource as Thumb;
            var item = thumb?.FindVisualParent<TimelineItem>();
            if (!(item?.DataContext is Entry entry)) return;
            // The pixel offset divided by Config.Instance.Swidth gives seconds; a left of 300 at
            // Swidth 100 gives a 3 s start.
            var start = TimeSpan.FromSeconds(Canvas.GetLeft(item) / Config.Instance.Swidth);
            if (thumb is RThumb && thumb.HorizontalAlignment == HorizontalAlignment.Left)
            {
                // Dragging the left edge moves In by the same amount as Start, so the content
                // keeps its place in time: moving Start from 3 s to 4 s raises In by 1 s.
                entry.In += start - entry.Start;
                // The edges stop at the clip's beginning and end.
                if (entry.In < TimeSpan.Zero)
                {
                    // In is negative here, so Start moves later by the overshoot; with In at -0.5
                    // s, Start gains 0.5 s and In becomes zero.
                    start -= entry.In;
                    entry.In = TimeSpan.Zero;
                }
            }
            else if (thumb is RThumb)
            {
                // Right edge: Out is In plus the item's width in seconds; In 2 s with a width of
                // 500 at Swidth 100 gives Out 7 s.
                entry.Out = entry.In + TimeSpan.FromSeconds(item.Width / Config.Instance.Swidth);
                // A video entry's Out is capped at its PositionStep.
                if (entry is VideoEntry video && entry.Out > video.PositionStep)
                {
                    entry.Out = video.PositionStep;
                }
            }
            // Set for every drag kind, so a plain move changes only Start.
            entry.Start = start;
            item.ClearValue(Canvas.LeftProperty);
            item.ClearValue(WidthProperty);
        }

        #endregion

        #region All Media Events

        private void InitializeMediaEvents()
        {
            Unosquare.FFME.MediaElement.FFmpegMessageLogged += OnMediaFFmpegMessageLogged;
        } 
        private void OnMediaClosed(object sender, EventArgs e)
        {
            lock (RecorderSyncLock)
            {
            }
            // Closing the media always clears IsPlay.
            vm.IsPlay.Value = false;
        }

        private void OnMediaStateChanged(object sender, MediaStateChangedEventArgs e)
        {
            // Only Close and Stop clear IsPlay; other states leave it as it is.
            if (e.MediaState==MediaPlaybackState.Close||e.MediaState==MediaPlaybackState.Stop)
                vm.IsPlay.Value = false;
        }

        #endregion

        /// <summary>
        /// Tracks which way the next toggle goes, and the two fields below hold the sizes to put
        /// back on leaving fullscreen.
        /// </summary>
        bool isFullscreen = false;
        GridLength timelineHeight;
        GridLength optionsWidth;

        private void ToggleFullscreen(object sender, RoutedEventArgs e)
        {
            if (!isFullscreen)
            {
                isFullscreen = true;
                ShowTitleBar = false;
                IgnoreTaskbarOnMaximize = true;
                ShowCloseButton = false;
                ResizeMode = ResizeMode.NoResize;
                WindowState = WindowState.Maximized;
                // Saved before being set to zero, so leaving fullscreen restores whatever sizes
                // the user had.
                timelineHeight = timeliner.Height;
                optionsWidth = optc.Width;
                // Lifts the 600 height cap (and the 700 width cap below) so the preview can fill
                // the screen.
                optr.MaxHeight = double.PositiveInfinity;
                border1.Height = new GridLength(0);
                timeliner.Height = new GridLength(0);
                optc.Width = new GridLength(0);
                border2.Width = new GridLength(0);
                mc.Margin = new Thickness(0);
                playc.MaxWidth = double.PositiveInfinity;
            }
            else
            {
                isFullscreen = false;
                ShowCloseButton = true;
                ShowTitleBar = true;
                WindowState = WindowState.Normal;
                IgnoreTaskbarOnMaximize = false;
                ResizeMode = ResizeMode.CanResize;
                // The caps of 600 and 700 and the 2-pixel borders are restored as fixed values,
                // not saved ones.
                optr.MaxHeight = 600;
                timeliner.Height = timelineHeight;
                border1.Height = new GridLength(2);
                playc.MaxWidth = 700;
                optc.Width = optionsWidth;
                border2.Width = new GridLength(2);
                mc.Margin = new Thickness(15, 15, 15, 50);
            }
        }
        private readonly object RecorderSyncLock = new object();
    }
}
