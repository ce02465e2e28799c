/*
 * Runs the main editing screen of a video and subtitle editor as a WPF view model. It holds the
 * open project (Voe), the imported media list (VFiles), the saved project list (Voes) and the
 * playhead in seconds (Position), and the view drives it through commands wired to private methods
 * in the constructor. During playback a DispatcherTimer moves Position, and CheckVideo then shows,
 * seeks and sounds the entries whose span covers it. Adding, cutting, removing and undoing entries
 * update Voe, the per-entry MediaElement players in the MediaVideo grid and the matching
 * AudioPlayers together, keyed by entry Id. Each edit stores entry snapshots in ActionStack, which
 * UndoAction and RedoAction replay, while VoeInit, CanUndo and CanRedo switch the matching
 * commands on and off.
 */
using AutoMapper;
using FFmpeg.NET;
using Microsoft.Win32;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Unosquare.FFME;
using Unosquare.FFME.Common;
using VELSAZO.Editor.Core;
using VELSAZO.Editor.Entities;
using VELSAZO.Editor.Models;
using VELSAZO.Editor.Utils;
using VELSAZO.Editor.Windows;
using static VELSAZO.Editor.Utils.ActionStack;
using MediaElement = Unosquare.FFME.MediaElement;
using MessageBroker = Reactive.Bindings.Notifiers.MessageBroker;

namespace VELSAZO.Editor.ViewModels
{
    public class RootViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// Shows the success, error and information messages; it is disposed in Dispose(bool).
        /// </summary>
        private readonly ToastViewModel _toast = new ToastViewModel();
        /// <summary>
        /// Guards the swap of curEntries and the steps that register new entries in Voe together
        /// with their players.
        /// </summary>
        private readonly object syncLock = new object();
        /// <summary>
        /// One preview player per video entry, keyed by entry Id and also placed in the MediaVideo
        /// grid. Its Tag holds the entry, which Stop reads to reset the player.
        /// </summary>
        private readonly Dictionary<string, MediaElement> Videos = new Dictionary<string, MediaElement>();
        /// <summary>
        /// Uses the same keys as Videos. Most code indexes it directly by the key of a video entry,
        /// so a video entry must gain and lose both players together.
        /// </summary>
        private readonly Dictionary<string, AudioPlayer> AudioPlayers = new Dictionary<string, AudioPlayer>();
        /// <summary>
        /// FFmpeg wrapper, used to read file metadata and to make thumbnails.
        /// </summary>
        private Engine _ffmpegnet;
        /// <summary>
        /// True once the project holds content. Save, Export, Screenshots, WordAdd, WordReset,
        /// Play, Stop, Forward and Back are built from it, so they stay disabled on an empty
        /// project. New players start hidden while it is true and visible while it is false.
        /// </summary>
        private ReactivePropertySlim<bool> VoeInit { get; } = new ReactivePropertySlim<bool>(false);
        /// <summary>
        /// Saved projects shown in the project list, loaded once in the constructor.
        /// </summary>
        public ReactiveCollection<Voe> Voes { get; } = new ReactiveCollection<Voe>();

        /// <summary>
        /// Seconds of project time per timeline tick, recomputed by TimeLine100 from the window
        /// width.
        /// </summary>
        private double tickFrequency = 6.0;
        private DispatcherTimer _timer;
        /// <summary>
        /// Measures the real time between timer ticks. Every place that starts the timer restarts
        /// it first, so paused time is never added to Position.
        /// </summary>
        private readonly Stopwatch playClock = new Stopwatch();
        /// <summary>
        /// The selected word as it was when selected or last saved. WordSave uses it as the
        /// "before" snapshot, and WordAdd uses it to put the original word back.
        /// </summary>
        private WordEntry CloneWordEntry;
        /// <summary>
        /// Copies all mapped properties of one WordEntry or VideoEntry onto another existing
        /// instance. The object held in Voe.Words is therefore changed in place rather than
        /// replaced.
        /// </summary>
        IMapper mapper;
        private Voe voe;
        /// <summary>
        /// Raises a change for every assignment. Clear swaps in a new empty project through this
        /// setter.
        /// </summary>
        public Voe Voe
        {
            get => voe;
            set { voe = value; RaisePropertyChanged(nameof(Voe)); }
        }
        private Grid mediaVideo;
        /// <summary>
        /// Fetched once from the main window and cached. If the main window is not a MainWindow the
        /// result is null and is not cached, so the next access looks again.
        /// </summary>
        public Grid MediaVideo
        {
            get
            {
                return mediaVideo ?? (mediaVideo = (Application.Current.MainWindow as MainWindow)?.MediaVideo);
            }
        }
        private double swidth = 1;
        /// <summary>
        /// 选中的字幕或素材
        /// </summary>
        public ReactivePropertySlim<object> SelectEntry { get; set; } = new ReactivePropertySlim<object>(null);
        public double TickFrequency
        {
            get => tickFrequency;
            set { SetProperty(ref tickFrequency, value); }
        }
        public double Swidth
        {
            get => swidth;
            set { SetProperty(ref swidth, value); }
        }

        /// <summary>
        /// Mirrors whether the playback timer is running. Every method that starts or stops _timer
        /// sets it afterwards.
        /// </summary>
        public ReactiveProperty<bool> IsPlay { get; } = new ReactiveProperty<bool>(false);
        /// <summary>
        /// Busy flag raised around edits, imports and saves.
        /// </summary>
        public ReactiveProperty<bool> IsDoing { get; } = new ReactiveProperty<bool>(false);
        private double position = 0;
        private int tabSelectedIndex = 0;
        /// <summary>
        /// -1 means that no word is selected in the list.
        /// </summary>
        private int wordSelectedIndex = -1;

        public ReactiveCollection<VFile> VFiles { get; } = new ReactiveCollection<VFile>();
        public ReactivePropertySlim<WordEntry> Word { get; set; } = new ReactivePropertySlim<WordEntry>(WordEntry.Null);
        public ReactivePropertySlim<bool> OpenUserInfo { get; } = new ReactivePropertySlim<bool>(false);
        public ReactiveProperty<LoginInfo> Login { get; } = new ReactiveProperty<LoginInfo>(new LoginInfo());
        /// <summary>
        /// Playhead in seconds of project time. It is written by the timer, by frame steps, by the
        /// slider while paused, by edits and by the "GoToStartTime" message.
        /// </summary>
        public double Position
        {
            get => position;
            set
            {
                SetProperty(ref position, value);
            }
        }

        /// <summary>
        /// Moving off tab 1 while a word is loaded drops the word and its list selection, so the
        /// editor starts empty on return. Setting the same index does nothing.
        /// </summary>
        public int TabSelectedIndex
        {
            get => tabSelectedIndex;
            set
            {
                if (value != tabSelectedIndex)
                {
                    if (tabSelectedIndex == 1 && !Word.Value.IsNull)
                    {
                        Word.Value = WordEntry.Null;
                        WordSelectedIndex = -1;
                        RaisePropertyChanged(nameof(WordSelectedIndex));
                    }
                    tabSelectedIndex = value;
                    RaisePropertyChanged(nameof(TabSelectedIndex));
                }
            }
        }

        /// <summary>
        /// Raises a change only when the index really changes.
        /// </summary>
        public int WordSelectedIndex
        {
            get => wordSelectedIndex;
            set
            {
                if (value != wordSelectedIndex)
                {
                    wordSelectedIndex = value;
                    RaisePropertyChanged(nameof(WordSelectedIndex));
                }
            }
        }

        /// <summary>
        /// 播放
        /// </summary>
        public ReactiveCommand PlayCommand { get; } = new ReactiveCommand();
        /// <summary>
        /// 停止
        /// </summary>
        public AsyncReactiveCommand StopCommand { get; } = new AsyncReactiveCommand();
        /// <summary>
        /// 前进1帧
        /// </summary>
        public ReactiveCommand ForwardCommand { get; }
        /// <summary>
        /// 后退1帧
        /// </summary>
        public ReactiveCommand BackCommand { get; }

        /// <summary>
        /// Mouse-up on the timeline pauses playback.
        /// </summary>
        public ReactiveCommand TlPreviewMouseUpCommand { get; } = new ReactiveCommand();
        public ReactiveCommand PsPreviewKeyDownCommand { get; } = new ReactiveCommand();
        public ReactiveCommand PsPreviewKeyUpCommand { get; } = new ReactiveCommand();
        /// <summary>
        /// Entries found in range by the previous CheckVideo call. The next call compares against
        /// it to hide the entries that have left the range.
        /// </summary>
        private List<Entry> curEntries = new List<Entry>();
        public ReactiveCommand<RoutedPropertyChangedEventArgs<double>> PsValueChangedCommand { get; } = new ReactiveCommand<RoutedPropertyChangedEventArgs<double>>();
        /// <summary>
        /// 截图
        /// </summary>
        public ReactiveCommand<Grid> ScreenshotsCommand { get; } = new ReactiveCommand<Grid>();
        /// <summary>
        /// 导入视频素材
        /// </summary>
        public AsyncReactiveCommand ImportVideoCommand { get; } = new AsyncReactiveCommand();
        /// <summary>
        /// 删除导入视频素材
        /// </summary>
        public ReactiveCommand DeleteImportVideoCommand { get; } = new ReactiveCommand();
        /// <summary>
        /// 添加视频素材命令
        /// </summary>
        public AsyncReactiveCommand<int> AddToVideoCommand { get; } = new AsyncReactiveCommand<int>();
        /// <summary>
        /// 保存
        /// </summary>
        public ReactiveCommand WordSaveCommand { get; } = new ReactiveCommand();
        /// <summary>
        /// 下拉选择
        /// </summary>
        public ReactiveCommand<SelectionChangedEventArgs> SelectionChangedCommand { get; } = new ReactiveCommand<SelectionChangedEventArgs>();
        /// <summary>
        /// 打开路径
        /// </summary>
        public ReactiveCommand<string> OpenDirCommand { get; } = new ReactiveCommand<string>();
        public ReactiveCommand SaveCommand { get; } = new ReactiveCommand();
        /// <summary>
        /// 打开视频字幕工程
        /// </summary>
        public ReactiveCommand<int> OpenVoeCommand { get; } = new ReactiveCommand<int>();
        /// <summary>
        /// 删除视频字幕工程
        /// </summary>
        public ReactiveCommand<int> DeleteVoeCommand { get; } = new ReactiveCommand<int>();
        public AsyncReactiveCommand ExportCommand { get; } = new AsyncReactiveCommand();
        /// <summary>
        /// 撤销
        /// </summary>
        public ReactiveCommand UndoCommand { get; } = new ReactiveCommand();
        /// <summary>
        /// 恢复
        /// </summary>
        public ReactiveCommand RedoCommand { get; }
        private ReactiveProperty<bool> CanUndo = new ReactiveProperty<bool>(false);
        private ReactiveProperty<bool> CanRedo = new ReactiveProperty<bool>(false);

        public AsyncReactiveCommand LoginCommand { get; } = new AsyncReactiveCommand();
        public AsyncReactiveCommand LogoutCommand { get; } = new AsyncReactiveCommand();
        public AsyncReactiveCommand VipCommand { get; } = new AsyncReactiveCommand();

        /// <summary>
        /// Wires every command to its method. Commands built from VoeInit, CanUndo, CanRedo or the
        /// play and selection state replace their initializer instances, so only the ones built
        /// here reach the view.
        /// </summary>
        public RootViewModel()
        {
            // The FFmpeg engine runs the ffmpeg.exe found in the FFME library's FFmpeg directory.
            _ffmpegnet = new Engine(Path.Combine(Library.FFmpegDirectory, "ffmpeg.exe"));
            // Both maps are self-maps, used only to copy one entry's values onto another of the
            // same type.
            mapper = new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<WordEntry, WordEntry>();
                cfg.CreateMap<VideoEntry, VideoEntry>();
            }).CreateMapper();
            //最近视频素材
            VFiles.AddRangeOnScheduler(VFile.GetAll());
            // The editor starts on an empty project, so VoeInit is false and the gated commands
            // stay disabled until a clip is added or a project is opened.
            Voes.AddRangeOnScheduler(Voe.LoadVoe());
            Voe = Voe.Empty;
            // Save is enabled only while the project has content.
            SaveCommand = VoeInit.ToReactiveCommand();
            SaveCommand.Subscribe(() =>
            {
                Save();
            });
            // The lambda is async void, so the command returns before the project has finished
            // loading.
            OpenVoeCommand.Subscribe(async (id) => { await OpenVoeAsync(id); });
            DeleteVoeCommand.Subscribe(id => DeleteVoe(id));
            ExportCommand = VoeInit.ToAsyncReactiveCommand();
            ExportCommand.Subscribe(async () =>
             {
                 await ExportAsync();
             });
            ScreenshotsCommand = VoeInit.ToReactiveCommand<Grid>().WithSubscribe(g => Screenshots(g));
            OpenDirCommand.Subscribe(s => OpenDir(s));
            ImportVideoCommand.Subscribe(async () => await ImportVideo());
            DeleteImportVideoCommand.Subscribe(id => DeleteImportVideo((int)id));
            AddToVideoCommand.Subscribe(async (id) => await AddToVideo(id));
            // Add and reset of words are gated by VoeInit, while save and selection are not.
            WordAddCommand = VoeInit.ToReactiveCommand().WithSubscribe(() => WordAdd());
            WordSaveCommand.Subscribe(() => WordSave());
            WordResetCommand = VoeInit.ToReactiveCommand().WithSubscribe(() => WordReset());
            SelectionChangedCommand.Subscribe(s => WordSelectionChanged(s));
            PlayCommand = VoeInit.ToReactiveCommand().WithSubscribe(() => Play());
            StopCommand = VoeInit.ToAsyncReactiveCommand().WithSubscribe(() => Stop());
            ForwardCommand = VoeInit.ToReactiveCommand().WithSubscribe(() => Forward());
            BackCommand = VoeInit.ToReactiveCommand().WithSubscribe(() => Back());
            TlPreviewMouseUpCommand.Subscribe(() => TlPreviewMouseUp());
            PsValueChangedCommand.Subscribe(e => PsValueChanged(e));
            PsPreviewKeyUpCommand.Subscribe(() => PsPreviewKeyUp());
            PsPreviewKeyDownCommand.Subscribe(() => PsPreviewKeyDown());
            // Undo and Redo are enabled from CanUndo and CanRedo, which every edit and replay
            // refreshes from ActionStack.
            UndoCommand = CanUndo.ToReactiveCommand().WithSubscribe(() => UndoAction());
            RedoCommand = CanRedo.ToReactiveCommand().WithSubscribe(() => RedoAction());
            LoginCommand.Subscribe(async () => await OpenLogin());
            VipCommand.Subscribe(async () => await OpenVip());
            LogoutCommand.Subscribe(async () => await LogoutAsync());
            // Not gated, so the timeline can be rescaled on an empty project too.
            TimeLine100Command = new ReactiveCommand<double>().WithSubscribe(w => TimeLine100(w));

            // Enabled only while not playing and an entry is selected.
            var entryCommandEnabled = IsPlay.CombineLatest(SelectEntry, (play, entry) => !play && entry != null);

            // Cut and remove are built from the same play-and-selection stream.
            CutApartCommand = entryCommandEnabled.ToAsyncReactiveCommand().WithSubscribe(()=> CutApartAsync());
            EntityRemoveCommand = entryCommandEnabled.ToReactiveCommand().WithSubscribe(() => EntityRemove());

            // The timer has to exist before Play, Stop or any step command runs, because they all
            // read _timer.
            InitTimer();
            // The "GoToStartTime" message moves the playhead to the start of the selected video
            // entry. A selected word or no selection leaves it unchanged, and only Position is
            // set, so the preview follows at the next CheckVideo.
            MessageBroker.Default.Subscribe<string>(s =>
            {
                if (s == "GoToStartTime")
                {
                    if (SelectEntry != null)
                    {
                        if (SelectEntry.Value is VideoEntry v)
                        {
                            Position = v.Start.TotalSeconds;
                        }
                    }
                }
            });
            // The login check runs on the thread pool and is not awaited, so the constructor
            // returns before it finishes.
            Task.Factory.StartNew(async () =>
            {
                await CheckVIP();
            });
        }
        /// <summary>
        /// 自动登录
        /// </summary>
        /// <returns></returns>
        private async Task CheckVIP()
        {
            // Without a stored user id there is no session to restore. Otherwise, after a
            // one-second wait, a successful profile request fills the login panel from the stored
            // config, with fallbacks for a missing photo, nickname or day count.
            if (UserConfig.Instance.Uid == null)
            {
                return;
            }
            await Task.Delay(1000);
            if (UrlHelp.GetUserInfo())
            {
                Login.Value.UserPhoto = UserConfig.Instance.Photo ?? "/Imgs/m.png";
                Login.Value.Nickname = UserConfig.Instance.Nickname ?? "登录";
                Login.Value.PackDay = UserConfig.Instance.PackDay ?? 0;
                Login.Value.IsLogin = true;
            }
        }
        private void InitTimer()
        {
            // Ticks every 15 ms. It stays disabled until Play or a key-up resumes it.
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(15);
            _timer.IsEnabled = false;
            _timer.Tick += Timer_Tick;
        }
        /// <summary>
        /// Does nothing while paused, so a tick that arrives after a stop changes nothing.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            if (IsPlay.Value)
            {
                // Each tick adds the time that really passed since the last one, so the position
                // keeps up with the clock and the sound even when ticks come late.
                Position += playClock.Elapsed.TotalSeconds;
                playClock.Restart();
                // Playback stops at the end of the project.
                if (Position >= Voe.MaxTime.TotalSeconds)
                {
                    Position = Voe.MaxTime.TotalSeconds;
                    // The timer is running here, so Play takes its stop branch and pauses at the
                    // end of the project.
                    Play();
                }
                // The preview is refreshed at the clamped position, so the last frame stays
                // visible after the stop.
                CheckVideo(Position);
            }
        }
        #region 前进，后退，播放，停止
        /// <summary>
        /// 播放
        /// </summary>
        private void Play()
        {
            // Play toggles: a running timer is stopped with its sound, a stopped one is started.
            // IsPlay mirrors the timer afterwards.
            if (_timer.IsEnabled)
            {
                _timer.Stop();
                AudioStop();
            }
            else
            {
                _timer.Start();
                // Restarted together with the timer, so the first tick adds only the time since
                // the start.
                playClock.Restart();
            }
            IsPlay.Value = _timer.IsEnabled;
        }

        /// <summary>
        /// 停止
        /// </summary>
        private async Task Stop()
        {
            // Stop resets every player. A player is hidden unless its entry starts at 0, it is
            // sought back to its In point and its sound is stopped, and then the playhead returns
            // to 0.
            IsPlay.Value = false;
            _timer.Stop();
            foreach (var item in Videos)
            {
                var m = item.Value;
                if ((m.Tag as Entry).Start != TimeSpan.Zero)
                {
                    m.Visibility = Visibility.Hidden;
                }
                else
                {
                    m.Visibility = Visibility.Visible;
                }
                AudioPlayers[item.Key]?.Stop();
                m.Position = (m.Tag as Entry).In;
            }
            AudioStop();
            Position = 0;
        }
        /// <summary>
        /// 前进1帧
        /// </summary>
        public void Forward()
        {
            // A step pauses playback first, then moves 0.1 s and clamps to the project length. For
            // example, 9.95 s with a 10 s project gives 10.05 s, which is clamped to 10 s.
            lock (this)
            {
                if (_timer.IsEnabled)
                {
                    _timer.Stop();
                    AudioStop();
                    IsPlay.Value = false;
                }
                Position += 0.1;
                if (Position > Voe.MaxTime.TotalSeconds)
                {
                    Position = Voe.MaxTime.TotalSeconds;
                }
                CheckVideo(Position);
            }
        }

        /// <summary>
        /// 后退1帧
        /// </summary>
        public void Back()
        {
            // Mirrors Forward but clamps at 0. For example, 0.05 s gives -0.05 s, which becomes 0.
            lock (this)
            {
                if (_timer.IsEnabled)
                {
                    _timer.Stop();
                    AudioStop();
                    IsPlay.Value = false;
                }
                Position -= 0.1;
                if (Position < 0)
                {
                    Position = 0;
                }
                CheckVideo(Position);
            }
        }
        /// <summary>
        /// Releasing the mouse on the timeline pauses and does not resume. IsPlay then reads false
        /// from the stopped timer.
        /// </summary>
        private void TlPreviewMouseUp()
        {
            _timer.Stop();
            AudioStop();
            IsPlay.Value = _timer.IsEnabled;
        }
        /// <summary>
        /// Whether playback was running when a key went down on the slider, so that key-up can
        /// resume it.
        /// </summary>
        bool wasPlaying = false;
        private void PsPreviewKeyDown()
        {
            // Captured before the stop, because the stop makes IsEnabled false.
            wasPlaying = _timer.IsEnabled;
            _timer.Stop();
            AudioStop();
            IsPlay.Value = _timer.IsEnabled;
        }

        private void PsPreviewKeyUp()
        {
            if (wasPlaying)
            {
                // Resumes only if playback was running at key-down, and restarts the clock so the
                // time the key was held is not added.
                _timer.Start();
                playClock.Restart();
            }
            IsPlay.Value = _timer.IsEnabled;
        }

        /// <summary>
        /// The slider moves the playhead only while paused. While playing, the timer owns Position
        /// and slider changes are ignored.
        /// </summary>
        private void PsValueChanged(RoutedPropertyChangedEventArgs<double> e)
        {
            if (!IsPlay.Value)
            {
                Position = e.NewValue;
                CheckVideo(Position);
            }

        }


        #endregion

        #region 字幕轨
        /// <summary>
        /// 检查轨道视频是否显示
        /// </summary>
        /// <param name="pos"></param>
        private void CheckVideo(double pos)
        {
            // The seconds value is turned into a TimeSpan so it can be compared with the entries'
            // Start and End.
            TimeSpan ts;
            lock (syncLock) { ts = TimeSpan.FromSeconds(pos); }
            // Both ends are inclusive, so at a cut point both neighbours match. With one piece at
            // 0–5 s and the next at 5–9 s, ts = 5 s selects both.
            var ks = Voe.Entries.Where(o => o.Start <= ts && ts <= o.End).ToList();
            foreach (var entry in ks)
            {
                if (entry.TrackType == TrackType.Word)
                {
                    var _word = Voe.Words.FirstOrDefault(o => o.Id == entry.Id);
                    // A word in range is set to show.
                    _word.Show = true;

                }
                else
                {
                    // Offset into the clip is its In plus timeline time minus the clip's start.
                    // With In = 4 s, Start = 10 s and ts = 12.5 s, the player seeks to 6.5 s.
                    var nst = entry.In + (ts - entry.Start);
                    // The player changes run through the dispatcher, synchronously when the caller
                    // is already on the UI thread, as the timer tick is.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Videos[entry.Id].Visibility = Visibility.Visible;
                        Videos[entry.Id].Position = nst;
                        // Sound is started only while the timer runs. While paused or stepping,
                        // only the picture is sought. During playback the audio player gets the
                        // current offset on every tick.
                        if (_timer.IsEnabled)
                        {
                            AudioPlayers[entry.Id].Play(nst);
                            AudioPlayers[entry.Id].CPos = nst;
                        }
                    });

                }
            }
            // Entries that were active on the previous check but are no longer in range get
            // hidden, and a video's sound stopped. Words are matched by Id, and a missing word is
            // skipped.
            foreach (var curitem in curEntries)
            {
                if (!ks.Contains(curitem))
                {
                    if (curitem.TrackType == TrackType.Word)
                    {
                        var _word = Voe.Words.FirstOrDefault(o => o.Id == curitem.Id);
                        if (_word != null)
                        {
                            _word.Show = false;
                        }
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            if (Videos.ContainsKey(curitem.Id))
                            {
                                Videos[curitem.Id].Visibility = Visibility.Hidden;
                                AudioPlayers[curitem.Id].Stop();
                            }
                        });
                    }
                }
            }
            // Becomes the baseline that the next call compares against.
            lock (syncLock) { curEntries = ks; }
        }
        #endregion

        #region 截图 
        /// <summary>
        /// Renders the grid at its current actual pixel size and 96 DPI into a PNG in the
        /// Screenshot folder, which is created when missing. The file is named from the local time
        /// down to hundredths of a second, and FileMode.Create overwrites an existing file with the
        /// same name.
        /// </summary>
        private void Screenshots(Grid ui)
        {
            if (!Directory.Exists(Config.Instance.Screenshot)) Directory.CreateDirectory(Config.Instance.Screenshot);
            using (Stream fs = new FileStream(Path.GetFullPath(Path.Combine(Config.Instance.Screenshot, DateTime.Now.ToString("yyMMddhhmmssff") + ".png")), FileMode.Create))
            {
                RenderTargetBitmap renderBitmap = new RenderTargetBitmap((int)ui.ActualWidth, (int)ui.ActualHeight, 96.0, 96.0, PixelFormats.Pbgra32);
                renderBitmap.Render(ui);
                var renderEncoder = new PngBitmapEncoder();
                renderEncoder.Frames.Add(BitmapFrame.Create(renderBitmap));
                renderEncoder.Save(fs);
            }
            _toast.ShowSuccess("已保存到Screenshot目录");
        }
        #endregion

        #region 导入视频内容
        /// <summary>
        /// 导入视频
        /// </summary>
        public async Task ImportVideo()
        {
            // Only one file can be picked. A cancelled dialog returns before IsDoing is set.
            var openfile = new OpenFileDialog()
            {
                Multiselect = false,
                AddExtension = true,
                CheckFileExists = true,
                Title = "视频文件",
                Filter = "Video (*.mp4, *.wmv, *.avi)|*.mp4;*.wmv;*.avi"
            };
            if (openfile.ShowDialog() != true)
                return;

            IsDoing.Value = true;

            var inputFile = new InputFile(openfile.FileName);
            // Metadata is read on the calling thread before the background work, and its frame
            // size is split into width and height for the VFile.
            var metadata = await _ffmpegnet.GetMetaDataAsync(inputFile, default);
            (int w, int h) = Util.ToSize(metadata.VideoData.FrameSize);

            // Thumbnail generation runs off the UI thread. The list update and clearing IsDoing go
            // back through the dispatcher; a failure is shown and clears IsDoing here.
            var import = Task.Factory.StartNew(async () =>
            {
                // The VFile is saved before its thumbnail exists, so that its Id can name the
                // thumbnail folder, Video/<Id>/small.png.
                var file = new VFile()
                {
                    Resource = openfile.FileName,
                    Name = Path.GetFileName(openfile.FileName),
                    Duration = metadata.Duration,
                    Width = w,
                    Height = h,
                    FrameRate = metadata.VideoData.Fps,
                    VideoCodec = metadata.VideoData.Format,
                    AudioCodec = metadata.AudioData?.Format
                };
                file.Save();

                var outputFile = new FileInfo(Path.Combine(Config.Instance.Video, file.Id.ToString(), "small.png"));
                if (!outputFile.Directory.Exists)
                {
                    outputFile.Directory.Create();
                }

                var options = new ConversionOptions();
                // The cover is the frame one second in, scaled to a width of 140.
                options.Seek = TimeSpan.FromSeconds(1);
                options.CustomWidth = 140;
                //取第1秒画面当封面
                await _ffmpegnet.GetThumbnailAsync(inputFile, new OutputFile(outputFile), options, default);
                file.Thumbnail = outputFile.FullName;
                // Stores the thumbnail path on the already saved record.
                file.Update();
                Application.Current.Dispatcher.Invoke(() =>
                {
                    VFiles.Add(file);
                    IsDoing.Value = false;
                });
            }).Unwrap();
            try
            {
                await import;
            }
            catch (Exception e)
            {
                _toast.ShowError($"Media Failed: {e.GetType()}\r\n{e.Message}");
                IsDoing.Value = false;
            }
        }
        /// <summary>
        /// 删除导入视频素材
        /// </summary>
        /// <param name="id"></param>
        public void DeleteImportVideo(int id)
        {
            // Nothing happens without confirmation or when the id is not in the list. The record
            // is removed from the list and from storage, and then its thumbnail folder is deleted
            // recursively in the background.
            if (!Utils.Msg.Confirm("确定要删除吗?")) return;
            var f = VFiles.FirstOrDefault(o => o.Id == id);
            if (f == null) return;
            IsDoing.Value = true;
            VFiles.Remove(f);
            f.Remove();
            IsDoing.Value = false;
            Task.Factory.StartNew(() =>
            {
                if (Directory.Exists(Path.Combine(Config.Instance.Video, id.ToString())))
                {
                    Directory.Delete(Path.Combine(Config.Instance.Video, id.ToString()), true);
                }
            });
        }
        #endregion

        #region 添加选中的视频素材
        /// <summary>
        /// Adds the chosen clip at the playhead, with In = 0 and Out = the file's duration. A
        /// missing source file shows an error and adds nothing.
        /// </summary>
        private async Task AddToVideo(int id)
        {
            var vFile = VFiles.FirstOrDefault(o => o.Id == id);
            if (!File.Exists(vFile.Resource))
            {
                _toast.ShowError("文件不存在");
                return;
            }
            IsDoing.Value = true;
            // The first clip of an empty project sets the project's size, description and
            // thumbnail.
            if (Voe.Entries.Count == 0)
            {
                Voe.Description = vFile.VideoCodec;
                Voe.Height = vFile.Height;
                Voe.Width = vFile.Width;
                Voe.Thumbnail = vFile.Thumbnail;
            }
            // The title is the file name up to its first dot, so "clip.v2.mp4" becomes "clip".
            // PositionStep starts as the file's duration and is replaced by the player's end time
            // once the file opens.
            var entry = new VideoEntry()
            {
                Id = "s" + GenerateID.Str(),
                Out = vFile.Duration,
                In = TimeSpan.Zero,
                Title = vFile.Name.Split('.')[0],
                Resource = vFile.Resource,
                VFileId = vFile.Id,
                Seekable = true,
                Thumb = vFile.Thumbnail,
                AspectRatio = vFile.AspectRatio,
                PositionStep = vFile.Duration,
                Start=TimeSpan.FromSeconds(Position)
            };

            try
            {
                // A clip added to a project that already has content starts hidden, and CheckVideo
                // shows it when the playhead reaches it. The first clip starts visible.
                var media = new MediaElement
                {
                    Tag = entry,
                    Name = entry.Id,
                    Visibility = VoeInit.Value ? Visibility.Hidden : Visibility.Visible,
                    Position = entry.In
                };
                MediaVideo.Children.Add(media);
                await media.Open(new FileInputStream(vFile.Resource));
                entry.PositionStep = media.PlaybackEndTime.Value;

                //添加到播放台
                lock (syncLock)
                {
                    // The entry and both players are registered under one lock, so CheckVideo
                    // finds them as a set.
                    Voe.AddEntryVideo(entry, true);
                    Videos.Add(entry.Id, media);
                    AudioPlayers.Add(entry.Id, new AudioPlayer(vFile.Resource, entry.In, entry.Out));
                }

                // The first clip sets the timeline scale from the window width and switches on the
                // gated commands.
                if (!VoeInit.Value)
                {
                    TimeLine100Command.Execute(Application.Current.MainWindow.ActualWidth);
                    VoeInit.Value = true;
                }
                // A clone is stored, so later edits to the live entry do not change the undo
                // snapshot.
                ActionStack.SaveState(EditAction.AddVideo, new List<Entry>() { entry.Clone() });
                CanUndo.Value = ActionStack.CanUndo();
            }
            catch (Exception e)
            {
                _toast.ShowError($"Media Failed: {e.GetType()}\r\n{e.Message}");
            }
            // Cleared on success and on failure alike.
            IsDoing.Value = false;
        }

        /// <summary>
        /// Builds and opens a player for an entry with the given visibility. On failure it shows
        /// the error and returns null.
        /// </summary>
        private async Task<MediaElement> VideoOpen(Entry entry, string uri, Visibility visibility = Visibility.Hidden)
        {
            try
            {
                var media = new MediaElement
                {
                    Tag = entry,
                    Name = entry.Id,
                    Visibility = visibility,
                    Position = entry.In
                };
                MediaVideo.Children.Add(media);
                await media.Open(new FileInputStream(uri));
                return media;
            }
            catch (Exception e)
            {
                _toast.ShowError($"Media Failed: {e.GetType()}\r\n{e.Message}");
            }
            return null;
        }
        #endregion

        #region 分离
        public AsyncReactiveCommand CutApartCommand { get; }
        /// <summary>
        /// Splits the selected entry at the playhead. A playhead at 0 returns before the busy flag
        /// is set.
        /// </summary>
        private async Task CutApartAsync()
        {
            if (Position == 0)
            {
                return;
            }
            IsDoing.Value = true;
            var posts = TimeSpan.FromSeconds(Position);
            var cur = SelectEntry.Value as Entry;
            // Nor does a cut where the playhead is not inside the selected entry, which would give
            // an empty or a reversed piece.
            if (posts <= cur.Start || posts >= cur.End)
            {
                IsDoing.Value = false;
                return;
            }
            // Cut offset inside the clip is its In plus the playhead minus the clip's start. With
            // In = 2 s, Start = 10 s and the playhead at 14 s, newStart is 6 s.
            var newStart = cur.In + (posts - cur.Start);
            var eid = "s" + GenerateID.Str();
            // The exact runtime type name selects the branch, so only a plain VideoEntry or
            // WordEntry is cut.
            if (SelectEntry.Value.GetType().Name == typeof(VideoEntry).Name)
            {
                var videoEntry = SelectEntry.Value as VideoEntry;
                //封面图
                var outputFile = new FileInfo(Path.Combine(Config.Instance.Video, videoEntry.VFileId.ToString(), eid + ".jpg"));
                if (!outputFile.Directory.Exists)
                {
                    outputFile.Directory.Create();
                }
                // The new piece's thumbnail is the frame at its new In point, stored in the source
                // file's folder as <new id>.jpg.
                var options = new ConversionOptions();
                options.Seek = newStart;
                options.CustomWidth = 140;
                await _ffmpegnet.GetThumbnailAsync(new InputFile(videoEntry.Resource), new OutputFile(outputFile), options, default);
                //复制实体
                var addVideoEntry = mapper.Map<VideoEntry>(videoEntry.Clone());
                // The copy keeps the original Out and starts at the playhead. With In = 2 s, Out =
                // 20 s and Start = 10 s, a cut at 14 s leaves the original playing 2–6 s from 10
                // s, and the new piece plays 6–20 s from 14 s.
                addVideoEntry.Id = eid;
                addVideoEntry.In = newStart;
                addVideoEntry.Out = videoEntry.Out;
                addVideoEntry.Start = posts;
                //加载视频
                var media = new MediaElement
                {
                    Tag = addVideoEntry,
                    Name = addVideoEntry.Id,
                    Visibility = VoeInit.Value ? Visibility.Hidden : Visibility.Visible,
                    Position = addVideoEntry.In
                };
                // The new player is opened before registration, so a failed open leaves the
                // project without the new entry.
                MediaVideo.Children.Add(media);
                await media.Open(new FileInputStream(addVideoEntry.Resource));
                //添加到播放器
                //添加到播放台
                lock (syncLock)
                {
                    Voe.AddEntryVideo(addVideoEntry, true);//播放台只有普通视频
                    Videos.Add(addVideoEntry.Id, media);
                    AudioPlayers.Add(addVideoEntry.Id, new AudioPlayer(addVideoEntry.Resource, addVideoEntry.In, addVideoEntry.Out));
                }
                // The original is shortened only after the new piece is registered.
                videoEntry.Out = newStart;
                // The snapshot order is [original after the cut, new piece]. UndoAction reads the
                // original Out back from the second item and removes the second item by Id.
                ActionStack.SaveState(EditAction.CutApart, new List<Entry>() { videoEntry.Clone(), addVideoEntry.Clone() });
            }
            else if (SelectEntry.Value.GetType().Name == typeof(WordEntry).Name)
            {
                var w = SelectEntry.Value as WordEntry;
                var addEntry = mapper.Map<WordEntry>(w.Clone());
                addEntry.Id = eid;
                addEntry.In = newStart;
                addEntry.Out = w.Out;
                addEntry.Start = posts;
                lock (syncLock)
                {
                    Voe.AddEntryWord(addEntry);
                }

                // Words have no player, so only the entry is added and the original is shortened.
                w.Out = newStart;
                ActionStack.SaveState(EditAction.CutApart, new List<Entry>() { w.Clone(), addEntry.Clone() });
            }
            // Only CanUndo is refreshed here, and CanRedo keeps its value.
            CanUndo.Value = ActionStack.CanUndo();
            IsDoing.Value = false;
        }
        #endregion

        #region 删除素材
        public ReactiveCommand EntityRemoveCommand { get; }
        /// <summary>
        /// Deletes the selected entry after confirmation. An entry on a locked track is refused
        /// with a message.
        /// </summary>
        private void EntityRemove()
        {
            if (!Utils.Msg.Confirm("确定要删除吗?")) return;
            // When this is the last entry the playhead returns to 0. This happens before the lock
            // check.
            if (Voe.Entries.Count == 1)
            {
                Position = 0;
            }
            var cur = SelectEntry.Value as Entry;
            if (Voe.Tracks[cur.TrackIndex].IsLock)
            {
                _toast.ShowInformation("已锁定不能删除");
                return;
            }
            IsDoing.Value = true;
            lock (syncLock)
            {
                if (SelectEntry.Value is WordEntry w)
                {
                    // A word is snapshotted before removal.
                    ActionStack.SaveState(EditAction.RemoveWord, new List<Entry>() { w.Clone() });
                    Voe.RemoveEntry(cur);
                }
                else
                {
                    var v = SelectEntry.Value as VideoEntry;
                    // A video loses its player from the grid and from both dictionaries, with its
                    // sound stopped, before the entry leaves the project.
                    var m = Videos[v.Id];
                    MediaVideo.Children.Remove(m);
                    m.Close();
                    Videos.Remove(v.Id);
                    AudioPlayers[v.Id].Stop();
                    AudioPlayers.Remove(v.Id);
                    Voe.RemoveEntry(v);
                    ActionStack.SaveState(EditAction.RemoveVideo, new List<Entry>() { v.Clone() });
                }
                // Removing the entry from the active set keeps the next CheckVideo from trying to
                // hide a player that is gone.
                if (curEntries.Contains(cur))//等于当前在播放的删除
                {
                    curEntries.Remove(cur);
                }
                // A playhead past the new end of the project is pulled back to it.
                if (Voe.MaxTime.TotalSeconds < Position)
                {
                    Position = Voe.MaxTime.TotalSeconds;
                }
            }
            // Removing the last entry switches the gated commands off.
            VoeInit.Value = Voe.Entries.Count > 0;
            IsDoing.Value = false;
            CanUndo.Value = ActionStack.CanUndo();
        }
        #endregion

        #region 字幕
        /// <summary>
        /// 保存
        /// </summary>
        private void WordSave()
        {
            // Refuses empty or whitespace-only text. Otherwise it copies the edited word onto the
            // stored word with the same Id.
            if (string.IsNullOrWhiteSpace(Word.Value.Text))
            {
                this._toast.ShowError("请输入文字内容！");
                return;
            }
            IsDoing.Value = true;
            var w = Voe.Words.FirstOrDefault(o => o.Id == Word.Value.Id);
            mapper.Map(Word.Value.Clone(), w);
            // Stores [before, after]: undo copies the first back and redo copies the second.
            ActionStack.SaveState(EditAction.ChangeWord, new List<Entry>() { CloneWordEntry.Clone(), Word.Value.Clone() });
            CanUndo.Value = ActionStack.CanUndo();
            // The saved state becomes the new "before", so the next save records only the changes
            // made after this one.
            CloneWordEntry = mapper.Map<WordEntry>(Word.Value.Clone());
            IsDoing.Value = false;
            _toast.ShowSuccess("保存成功！");
        }
        /// <summary>
        /// 添加
        /// </summary>
        public ReactiveCommand WordAddCommand { get; }
        /// <summary>
        /// Adds the word in the editor as a new entry. Empty or whitespace-only text is refused.
        /// </summary>
        private void WordAdd()
        {
            if (string.IsNullOrWhiteSpace(Word.Value.Text))
            {
                this._toast.ShowError("请输入文字内容！");
                return;
            }
            IsDoing.Value = true;
            var w = Word.Value.Clone();
            // A fresh word starts at the playhead with In 0, Out 5 s and the title "T", and is
            // shown at once.
            if (w.IsNull)
            {
                w.Start = TimeSpan.FromSeconds(Position);
                w.In = TimeSpan.Zero;
                w.Out = TimeSpan.FromSeconds(5);
                w.Title = "T";

                w.IsNull = false;
                w.Show = true;
            }
            else
            {
                // When the editor holds an existing word, that stored word is reset to its
                // pre-edit snapshot, and the edited copy is added as a separate word.
                var nw = Voe.Words.FirstOrDefault(o => o.Id == Word.Value.Id);
                mapper.Map(CloneWordEntry.Clone(), nw);
            }
            lock (syncLock)
            {
                // A new "w"-prefixed Id is given under the lock, so the copy never shares the
                // original's Id.
                w.Id = "w" + GenerateID.Str();
                Voe.AddEntryWord(w);
            }
            _toast.ShowSuccess("添加成功！");
            ActionStack.SaveState(EditAction.AddWord, new List<Entry>() { w.Clone() });
            CanUndo.Value = ActionStack.CanUndo();
            // The editor is cleared after adding.
            Word.Value = WordEntry.Null;
            IsDoing.Value = false;
        }
        public ReactiveCommand WordResetCommand { get; }
        /// <summary>
        /// Clears the editor without touching the project.
        /// </summary>
        private void WordReset()
        {
            Word.Value = WordEntry.Null;
        }
        #endregion
        /// <summary>
        /// Selecting a word switches to the word tab, loads the word and snapshots it for save and
        /// add. An event with no added item leaves the editor as it is.
        /// </summary>
        private void WordSelectionChanged(SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                // Setting the tab to 1 first is safe, because the tab setter clears the word only
                // when leaving tab 1.
                TabSelectedIndex = 1;
                Word.Value = (e.AddedItems[0] as WordEntry);
                CloneWordEntry = Word.Value.Clone();
            }
        }


        private void OpenDir(string path)
        {
            try
            {
                // Explorer's /select opens the folder with the item highlighted. The path is
                // quoted so spaces survive, and any failure shows an error.
                Process.Start("explorer.exe", "/select,\"" + path + "\"");
            }
            catch
            {
                _toast.ShowError("无法打开图像文件夹");
            }
        }

        /// <summary>
        /// 保存工程
        /// </summary>
        private void Save()
        {
            // A project without an identity gets the default name, is marked as being edited and
            // is added to the list before it is written.
            IsDoing.Value = true;
            if (voe.IsEmpty)
            {
                voe.Name = "未命名";
                voe.Editing = true;
                Voes.Add(voe);
            }
            Voe.UpsertVoe(voe);
            IsDoing.Value = false;
            _toast.ShowSuccess("保存成功！");
        }

        /// <summary>
        /// 打开工程
        /// </summary>
        /// <param name="id"></param>
        private async Task OpenVoeAsync(int id)
        {
            // Resets the playhead and closes all current players before loading.
            Position = 0;
            Clear();
            if (!Voe.IsEmpty)
            {
                Voe.Editing = false;
            }
            // The project is read as last saved; the list's copy can be older.
            var nvoe = Voe.LoadVoe().FirstOrDefault(o => o.Id == id);
            // The saved project's identity is copied into the current Voe, and the timeline is
            // rebuilt before its entries are added back.
            Voe.Id = nvoe.Id;
            Voe.Name = nvoe.Name;
            Voe.Editing = true;
            Voe.InitTimeLine();
            for (int i = 0; i < nvoe.Videos.Count; i++)
            {
                var video = nvoe.Videos[i];
                // Each video is registered, then its media is opened and awaited before the next
                // one. The players are added only after a successful open. As on stop, only a
                // piece that starts at 0 is shown.
                Voe.AddEntryVideo(video, false);
                var media = new MediaElement
                {
                    Tag = video,
                    Name = video.Id,
                    Visibility = video.Start == TimeSpan.Zero ? Visibility.Visible : Visibility.Hidden,
                    Position = video.In
                };
                MediaVideo.Children.Add(media);
                await media.Open(new FileInputStream(video.Resource));
                Videos.Add(video.Id, media);
                AudioPlayers.Add(video.Id, new AudioPlayer(video.Resource, video.In, video.Out));
            }
            // Words need no player, so they are added without waiting.
            for (int i = 0; i < nvoe.Words.Count; i++)
            {
                Voe.AddEntryWord(nvoe.Words[i]);
            }
            // The timeline is rescaled for the loaded length, and the gated commands are switched
            // on.
            TimeLine100Command.Execute(Application.Current.MainWindow.ActualWidth);
            VoeInit.Value = true;
        }

        /// <summary>
        /// 删除工程
        /// </summary>
        /// <param name="id"></param>
        private void DeleteVoe(int id)
        {
            // Nothing happens without confirmation. Otherwise the project is removed from the list
            // and from storage by Id.
            if (!Utils.Msg.Confirm("确定要删除吗?")) return;
            var v = Voes.FirstOrDefault(o => o.Id == id);
            Voes.Remove(v);
            Voe.RemoveVoe(v.Id);
        }

        /// <summary>
        /// 导出
        /// </summary>
        #region 导出
        private async Task ExportAsync()
        {
            // The project is saved first, in the same way Save does it, so the export dialog works
            // on a stored project.
            if (Voe.IsEmpty)
            {
                voe.Name = "未命名";
                voe.Editing = true;
                Voes.Add(voe);
            }
            Voe.UpsertVoe(voe);
            var exportWindow = new ExportWindow() { Owner = Application.Current.MainWindow, ShowInTaskbar = false };
            (exportWindow.DataContext as ExportViewModel).SaveName.Value = Voe.Name;
            // Cancelling leaves the project saved and open.
            if (exportWindow.ShowDialog() == true)
            {
                // On confirmation the project is marked as exported and the editor is emptied. The
                // project is kept in cVoe, because Clear replaces Voe.
                voe.Editing = false;
                Voe.Outing = true;
                VoeInit.Value = false;
                var cVoe = Voe;
                Clear();//清理资源
                var exVm = (exportWindow.DataContext as ExportViewModel);
                if (exVm.IsVideo.Value)
                {
                    // The extension is the export type in lower case, so "MP4" gives
                    // "<SavePath>/<SaveName>.mp4".
                    var t = exVm.ExportType.Value.ToLower();
                    var file = Path.Combine(exVm.SavePath.Value, exVm.SaveName.Value + "." + t);
                    await cVoe.ExportVideoAsync(file, exVm.ExportType.Value, exVm.VideoSize.Value, exVm.VideoBitrate.Value, exVm.VideoFps.Value);
                }
                else
                {
                    // For audio the extension comes from the audio type's name in lower case.
                    var t = exVm.AuType.Value.ToString().ToLower();
                    var file = Path.Combine(exVm.SavePath.Value, exVm.SaveName.Value + "." + t);
                    await cVoe.ExportAudioAsync(file, exVm.AudioSampleRate.Value, exVm.Channel.Value, exVm.AudioBitrate.Value);
                }
            }
        }
        #endregion
        #region 撤销，重做
        /// <summary>
        /// Takes the last state from ActionStack and reverses it according to its Cause. Entries
        /// holds the snapshots stored when the edit was made.
        /// </summary>
        private void UndoAction()
        {
            IsDoing.Value = true;
            var acstate = ActionStack.Undo(true);
            if (acstate.Cause == EditAction.AddVideo)
            {
                //删除视频
                var m = Videos[acstate.Entries[0].Id];
                MediaVideo.Children.Remove(m);
                m.Close();
                Videos.Remove(acstate.Entries[0].Id);
                Voe.RemoveEntry(acstate.Entries[0]);
                AudioPlayers[acstate.Entries[0].Id].Stop();
                AudioPlayers.Remove(acstate.Entries[0].Id);
                // VoeInit follows whether any player is left in the grid.
                VoeInit.Value = MediaVideo.Children.Count > 0;
            }
            else if (acstate.Cause == EditAction.RemoveVideo)
            {
                //还原视频
                var video = ((VideoEntry)acstate.Entries[0]).Clone();
                var uri = ((VideoEntry)acstate.Entries[0]).Resource;
                // A removed video is rebuilt from a clone of its snapshot, hidden when the project
                // has content.
                var media = new MediaElement
                {
                    Tag = video,
                    Name = video.Id,
                    Visibility = VoeInit.Value ? Visibility.Hidden : Visibility.Visible,
                    Position = video.In
                };
                MediaVideo.Children.Add(media);
                // GetAwaiter() alone does not wait, so the player is registered while the file is
                // still opening.
                media.Open(new FileInputStream(uri)).GetAwaiter();
                //添加到播放台
                Voe.AddEntryVideo(video, true);
                Videos.Add(video.Id, media);
                AudioPlayers.Add(video.Id, new AudioPlayer(video.Resource, video.In, video.Out));
                VoeInit.Value = true;
            }
            else if (acstate.Cause == EditAction.AddWord)
            {
                //删除文字
                Voe.RemoveEntry(acstate.Entries[0]);
            }
            else if (acstate.Cause == EditAction.RemoveWord)
            {
                //还原文字
                var w = ((WordEntry)acstate.Entries[0]).Clone();
                Voe.AddEntryWord(w);
            }
            else if (acstate.Cause == EditAction.CutApart)
            {
                //还原分离
                var cur = Voe.Entries.FirstOrDefault(o => o.Id == acstate.Entries[0].Id);
                // The second piece's Out is the original's end before the cut. With pieces 2–6 s
                // and 6–20 s, the original gets Out 20 s back.
                cur.Out = acstate.Entries[1].Out;
                //删除第二个片段 
                Voe.RemoveEntry(acstate.Entries[1]);
                // The type of the first snapshot decides whether the second piece also has players
                // to close.
                if (acstate.Entries[0] is VideoEntry)
                {
                    var m = Videos[acstate.Entries[1].Id];
                    MediaVideo.Children.Remove(m);
                    m.Close();
                    Videos.Remove(acstate.Entries[1].Id);
                    AudioPlayers[acstate.Entries[1].Id].Stop();
                    AudioPlayers.Remove(acstate.Entries[1].Id);
                }
            }
            else if (acstate.Cause == EditAction.ChangeWord)
            {
                //文字
                var cw = Voe.Words.FirstOrDefault(o => o.Id == acstate.Entries[0].Id);
                var dw = acstate.Entries[0] as WordEntry;
                // The "before" snapshot is copied back onto the stored word in place.
                mapper.Map(dw.Clone(), cw);

            }
            // Both flags are refreshed, so Redo becomes available after an undo.
            CanRedo.Value = ActionStack.CanRedo();
            CanUndo.Value = ActionStack.CanUndo();
            IsDoing.Value = false;
        }
        /// <summary>
        /// Takes the next state from ActionStack.Redo and branches on its Cause, reading the same
        /// Entries layout as UndoAction.
        /// </summary>
        private void RedoAction()
        {
            IsDoing.Value = true;
            var acstate = ActionStack.Redo();
            if (acstate.Cause == EditAction.AddVideo)
            {
                //删除视频
                var m = Videos[acstate.Entries[0].Id];
                MediaVideo.Children.Remove(m);
                m.Close();
                Videos.Remove(acstate.Entries[0].Id);
                Voe.RemoveEntry(acstate.Entries[0]);
                AudioPlayers[acstate.Entries[0].Id].Stop();
                AudioPlayers.Remove(acstate.Entries[0].Id);
            }
            else if (acstate.Cause == EditAction.RemoveVideo)
            {
                //还原视频
                var video = ((VideoEntry)acstate.Entries[0]).Clone();
                // A re-removed video is rebuilt from a clone of its snapshot, as in UndoAction.
                var uri = ((VideoEntry)acstate.Entries[0]).Resource;
                var media = new MediaElement
                {
                    Tag = video,
                    Name = video.Id,
                    Visibility = VoeInit.Value ? Visibility.Hidden : Visibility.Visible,
                    Position = video.In
                };
                MediaVideo.Children.Add(media);
                media.Open(new FileInputStream(uri)).GetAwaiter();
                //添加到播放台
                Voe.AddEntryVideo(video, true);
                Videos.Add(video.Id, media);
                AudioPlayers.Add(video.Id, new AudioPlayer(video.Resource, video.In, video.Out));
                VoeInit.Value = true;
            }
            else if (acstate.Cause == EditAction.AddWord)
            {
                //删除文字
                Voe.RemoveEntry(acstate.Entries[0]);
            }
            else if (acstate.Cause == EditAction.RemoveWord)
            {
                //还原文字
                var w = ((WordEntry)acstate.Entries[0]).Clone();
                Voe.AddEntryWord(w);
            }
            else if (acstate.Cause == EditAction.RemoveCutApart)
            {
                //还原分离
                var cur = Voe.Entries.FirstOrDefault(o => o.Id == acstate.Entries[0].Id);
                cur.Out = acstate.Entries[0].Out;

                if (acstate.Entries[0] is VideoEntry)
                {
                    var video = ((VideoEntry)acstate.Entries[1]);
                    var uri = ((VideoEntry)acstate.Entries[1]).Resource;
                    var media = new MediaElement
                    {
                        Tag = video,
                        Name = video.Id,
                        Visibility = Visibility.Hidden,
                        Position = video.In
                    };
                    MediaVideo.Children.Add(media);
                    media.Open(new FileInputStream(uri)).GetAwaiter();
                    //添加到播放台
                    Voe.AddEntryVideo(video, true);
                    Videos.Add(video.Id, media);
                    AudioPlayers.Add(video.Id, new AudioPlayer(video.Resource, video.In, video.Out));
                }
                else
                {
                    var w = (WordEntry)acstate.Entries[1];
                    Voe.AddEntryWord(w);
                }
            }
            else if (acstate.Cause == EditAction.ChangeWord)
            {
                //文字
                var cw = Voe.Words.FirstOrDefault(o => o.Id == acstate.Entries[0].Id);
                // The "after" snapshot is copied onto the stored word.
                var dw = acstate.Entries[1] as WordEntry;
                mapper.Map(dw.Clone(), cw);
            }
            // Both flags are refreshed after each redo.
            CanRedo.Value = ActionStack.CanRedo();
            CanUndo.Value = ActionStack.CanUndo();
            IsDoing.Value = false;
        }
        #endregion
        private void Clear()
        {
            Position = 0;
            // Raised again, because SetProperty raises nothing when Position was already 0 and the
            // bindings still need a refresh.
            RaisePropertyChanged(nameof(Position));
            if (!Voe.IsEmpty)
            {
                Voe.Editing = false;
                // Switching projects replaces Voe with a new empty project.
                Voe = Voe.Empty;//切换情况
                VoeInit.Value = false;
            }
            // Every player is closed and dropped, from the preview grid too, also those of a
            // project that was never saved.
            foreach (var item in Videos)
            {
                item.Value.Close();
                // Each player's sound is stopped together with its video.
                AudioPlayers[item.Key].Stop();
            }
            // The grid and both dictionaries are cleared together, so no player is left without an
            // entry.
            MediaVideo.Children.Clear();
            Videos.Clear();
            AudioPlayers.Clear();
        }



        public ReactiveCommand<double> TimeLine100Command { get; }
        /// <summary>
        /// 适应界面大小变化
        /// </summary>
        /// <param name="width"></param>
        private void TimeLine100(double width)
        {
            // From the width, 226 px are taken off and the rest is divided by 10 to get the number
            // of ticks. The project length divided by that number gives the seconds per tick. With
            // width 1226 and a 300 s project: (1226 − 226) / 10 = 100 ticks, so 3 s per tick. A
            // width of 226 gives a divisor of 0, which results in infinity, or NaN for an empty
            // project.
            var w = ((width - 156 - 70) / 10);
            TickFrequency = Voe.MaxTime.TotalSeconds / w;
        }

        public async Task OpenLogin(bool govip = false)
        {
            // A logged-in user gets the user info panel, and anyone else gets the modal login
            // window.
            if (Login.Value.IsLogin)
            {
                OpenUserInfo.Value = true;
            }
            else
            {
                Window window = new LoginWindow();
                window.Owner = Application.Current.MainWindow;
                window.ShowInTaskbar = false;
                if (window.ShowDialog() == true)
                {
                    // After a successful login the panel is filled from the stored config.
                    Login.Value.UserPhoto = UserConfig.Instance.Photo;
                    Login.Value.Nickname = UserConfig.Instance.Nickname;
                    Login.Value.PackDay = UserConfig.Instance.PackDay;
                    Login.Value.IsLogin = true;
                    // Called from OpenVip with govip true. IsLogin is now true, so OpenVip goes
                    // straight to the VIP window without looping back here.
                    if (govip)
                    {
                        await OpenVip();
                    }
                }
            }
        }
        public async Task LogoutAsync()
        {
            // The logout request runs on the thread pool and is built from the stored user
            // identifiers. A failed request leaves the login state unchanged.
            await Task.Factory.StartNew(() =>
            {
                var url = UrlHelp.BaseUrl + $"?class=WeChat&type=Logout&token=YOUR_API_TOKEN&soft_type={UrlHelp.SoftType}&user_id={UserConfig.Instance.Uid}&open_key={UserConfig.Instance.OpenKey}";
                var result = UrlHelp.Get(url);
                if (!result.Item1)
                {
                    return;
                }
                // On success the stored user config is deleted, and the panel is reset on the UI
                // thread.
                UserConfig.Delete();
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Login.Value.UserPhoto = "";
                    Login.Value.Nickname = "登录";
                    Login.Value.PackDay = 0;
                    Login.Value.IsLogin = false;
                    OpenUserInfo.Value = false;
                });
            });
        }

        public async Task OpenVip()
        {
            // A user who is not logged in goes through login first, which then reopens this
            // method.
            if (!Login.Value.IsLogin)
            {
                await OpenLogin(true);
            }
            else
            {
                Window window = new VipWindow();
                window.ShowInTaskbar = false;
                window.Owner = Application.Current.MainWindow;
                if (window.ShowDialog() == true)
                {
                    // Only the remaining days are refreshed after the VIP dialog.
                    Login.Value.PackDay = UserConfig.Instance.PackDay;
                }
            }
        }
        /// <summary>
        /// Stops the sound of each player that has an audio player. The key check skips ids that
        /// are missing from AudioPlayers.
        /// </summary>
        private void AudioStop()
        {
            foreach (var item in Videos)
            {
                if (AudioPlayers.ContainsKey(item.Key))
                    AudioPlayers[item.Key].Stop();
            }
        }

        /// <summary>
        /// Dispose(true) closes all players and disposes the toast view model.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool b)
        {
            // Players are closed in both cases, and the toast is disposed only when disposing is
            // true.
            Clear();
            if (b)
            {
                _toast?.Dispose();
            }
        }
    }
}
