/*
 * View model for an export dialog that offers fixed choice lists for container, video size,
 * bitrate, frame rate and audio settings, and holds the user's current picks as reactive
 * properties. The constructor fills the lists, sets defaults, wires the three commands and
 * subscribes to the format, audio type and quality properties so that changing one updates
 * dependent values. OK validates the name and path, sets DialogResult to true and closes the open
 * ExportWindow. The chosen folder is read from and written back to the shared Config.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Forms;
using Reactive.Bindings;
using VELSAZO.Editor.Core;
using ValidationResult = System.Windows.Controls.ValidationResult;

namespace VELSAZO.Editor.ViewModels
{
    public class ExportViewModel : BindableBase
    {
        private bool? dialogResult;

        /// <summary>
        /// Raises a change notification only when the value really changes, so setting the same
        /// value twice fires nothing.
        /// </summary>
        public bool? DialogResult
        {
            get => dialogResult;
            set
            {
                if (dialogResult == value)
                {
                    return;
                }

                dialogResult = value;
                RaisePropertyChanged();
            }
        }

        public List<string> ViewExportTypes { get; }
        public List<string> ViewVideoSize { get; }
        public List<int> ViewVideoBitrate { get; }
        public List<int> ViewVideoFps { get; }
        /// <summary>
        /// Unlike the other lists this one is observable, because the audio type subscription
        /// inserts and removes entries while the dialog is open.
        /// </summary>
        public ReactiveCollection<int> ViewAudioBitrate { get; }
        public List<int> ViewAudioSampleRate { get; }
        public ReactiveProperty<bool> IsVideo { get; }
        public ReactiveProperty<bool> ShowAudioBitrate { get; }
        public ReactiveProperty<string> ExportType { get; }
        public ReactiveProperty<string> SaveName { get; }
        public ReactiveProperty<string> SavePath { get; }
        public ReactiveProperty<string> VideoSize { get; }
        public ReactiveProperty<int> VideoBitrate { get; }
        public ReactiveProperty<int> VideoFps { get; }
        public ReactiveProperty<VideoQuality> Quality { get; }
        public ReactiveProperty<int> AudioBitrate { get; }
        public ReactiveProperty<int> AudioSampleRate { get; }
        public ReactiveProperty<int> Channel { get; }
        public ReactiveProperty<AudioType> AuType { get; }

        public ExportViewModel()
        {
            ViewExportTypes = new List<string>
            {
                "MP4",
                "AVI",
                "FLV",
                "MOV",
                "仅导出音频"
            };
            ViewVideoSize = new List<string>
            {
                "640x360",
                "720x405",
                "800x450",
                "1024x576",
                "1280x720",
                "1920x1080"
            };

            ViewVideoBitrate = new List<int>
            {
                1000,
                1500, 2000, 3000, 4000, 5000, 6000, 7000, 8000, 10000, 16000, 40000, 80000
            };

            ViewVideoFps = new List<int> {10, 15, 20, 25, 30, 50, 60};
            ViewAudioBitrate = new ReactiveCollection<int>
            {
                48, 96, 128, 192, 256, 320
            };

            ViewAudioSampleRate = new List<int> {8000, 12000, 16000, 22050, 32000, 44100,48000};

            IsVideo = new ReactiveProperty<bool>(true);
            ShowAudioBitrate = new ReactiveProperty<bool>(true);
            ExportType = new ReactiveProperty<string>("MP4");
            // With IgnoreInitialValidationError the empty starting value shows no error until OK
            // forces validation.
            SaveName = new ReactiveProperty<string>(mode: ReactivePropertyMode.IgnoreInitialValidationError);
            SavePath = new ReactiveProperty<string>(mode: ReactivePropertyMode.IgnoreInitialValidationError);
            // The last folder picked in SelectPath is restored here from Config.
            SavePath.Value = Config.Instance.SavePath;
            VideoSize = new ReactiveProperty<string>("1920x1080");
            VideoBitrate = new ReactiveProperty<int>(8000);
            VideoFps = new ReactiveProperty<int>(30);
            Quality = new ReactiveProperty<VideoQuality>(VideoQuality.Fast);
            AudioBitrate = new ReactiveProperty<int>(192);
            AudioSampleRate = new ReactiveProperty<int>(48000);
            Channel = new ReactiveProperty<int>(1);
            AuType = new ReactiveProperty<AudioType>(AudioType.MP3);
            CloseCommand = new ReactiveCommand();
            OKCommand = new ReactiveCommand();
            SelectPathCommand = new ReactiveCommand();

            OKCommand.Subscribe(() => { OK(); });
            CloseCommand.Subscribe(() => { Close(); });
            SelectPathCommand.Subscribe(() => { SelectPath(); });

            // Blank or whitespace-only input yields the error message, and any other text clears
            // the error.
            SaveName.SetValidateNotifyError(x => string.IsNullOrWhiteSpace(x) ? "必填" : null);
            SavePath.SetValidateNotifyError(x => string.IsNullOrWhiteSpace(x) ? "必填" : null);

            // The subscription fires at once with the current value "MP4", so IsVideo starts true,
            // and only the last export type entry turns it false.
            ExportType.Subscribe(s =>
            {
                IsVideo.Value = s != "仅导出音频";
            });

            // This fires immediately with MP3, so 16 is placed at the front of the audio bitrate
            // list at startup. Switching to WMA swaps that 16 for 24 at index 0, and switching
            // back reverses the swap, so at most one of the two is present at a time.
            AuType.Subscribe(s =>
            {
                if (s == AudioType.WMA)
                {
                    if (!ViewAudioBitrate.Contains(24))
                    {
                        ViewAudioBitrate.Insert(0, 24);
                    }
                    ViewAudioBitrate.Remove(16);
                    ShowAudioBitrate.Value = true;
                }
                else if (s == AudioType.MP3)
                {
                    if (!ViewAudioBitrate.Contains(16))
                    {
                        ViewAudioBitrate.Insert(0, 16);
                    }
                    ViewAudioBitrate.Remove(24);
                    ShowAudioBitrate.Value = true;
                }
                else
                {
                    // For any other audio type the bitrate list is hidden, but AudioBitrate keeps
                    // its last value.
                    ShowAudioBitrate.Value = false;
                }
            });

            // Picking a quality overwrites any bitrate the user chose by hand, and it runs once at
            // construction, so the initial Fast sets VideoBitrate to 8000 again. Any quality other
            // than High or Fast maps to 10000.
            Quality.Subscribe(s =>
            {
                if (s==VideoQuality.High)
                {
                    VideoBitrate.Value = 6000;  
                }
                else if (s== VideoQuality.Fast)
                {
                    VideoBitrate.Value = 8000;  
                }
                else
                {
                    
                    VideoBitrate.Value = 10000;  
                }
            });
        }
        public ReactiveCommand CloseCommand { get; }
        private void Close()
        {
           // Searches every open window of the application rather than a stored reference, and
           // closes only the first ExportWindow found; if none is open nothing happens.
           var window= System.Windows.Application.Current.Windows.OfType<ExportWindow>().FirstOrDefault();
           window?.Close();
        }

        public ReactiveCommand OKCommand { get; }
        private void OK()
        {
            // Both properties are forced to validate before the check, so the user sees errors on
            // both fields at once rather than one at a time.
            SaveName.ForceValidate();
            SavePath.ForceValidate();
            if (SaveName.HasErrors || SavePath.HasErrors)
            {
                return;
            }
            // DialogResult is set before the window closes, so anything reading it after closing
            // sees true; on a cancelled close it keeps its earlier value.
            this.DialogResult = true;
            Close();
        }
        public ReactiveCommand SelectPathCommand { get; }
        private void SelectPath()
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            // If the user cancels the folder dialog, SavePath and Config are left untouched.
            if (dialog.ShowDialog()==System.Windows.Forms.DialogResult.OK)
            {
                SavePath.Value = dialog.SelectedPath;
                // The chosen folder is saved to Config immediately, so it is the default the next
                // time this view model is built.
                Config.Instance.SavePath = SavePath.Value;
                Config.Save();
            }
        }
    }
}
