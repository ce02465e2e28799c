using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using FFMpegCore;
using Newtonsoft.Json;
using VELSAZO.Editor.Core;
using VELSAZO.Editor.Entities;
using VELSAZO.Editor.Utils;

namespace VELSAZO.Editor.Models
{
    /// <summary>
    /// A project: its clips and words on the timeline. Videos and Words are what is saved.
    /// </summary>
    public class Voe : BindableBase
    {
        private const string FileName = "voes.json";

        private int id;
        private string name;
        private bool editing;
        private bool outing;

        /// <summary>
        /// 0 until the project is saved.
        /// </summary>
        public int Id
        {
            get => id;
            set { if (SetProperty(ref id, value)) RaisePropertyChanged(nameof(IsEmpty)); }
        }

        public string Name { get => name; set => SetProperty(ref name, value); }

        public bool Editing { get => editing; set => SetProperty(ref editing, value); }

        public bool Outing { get => outing; set => SetProperty(ref outing, value); }

        [JsonIgnore]
        public bool IsEmpty => Id == 0;

        public string Description { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public string Thumbnail { get; set; }

        public List<VideoEntry> Videos { get; } = new List<VideoEntry>();

        public ObservableCollection<WordEntry> Words { get; } = new ObservableCollection<WordEntry>();

        /// <summary>
        /// Every entry on the timeline.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<Entry> Entries { get; } = new ObservableCollection<Entry>();

        [JsonIgnore]
        public ObservableCollection<Track> Tracks { get; } = new ObservableCollection<Track>();

        /// <summary>
        /// The latest End of the entries.
        /// </summary>
        [JsonIgnore]
        public TimeSpan MaxTime => Entries.Count == 0 ? TimeSpan.Zero : Entries.Max(o => o.End);

        /// <summary>
        /// A new empty project each time.
        /// </summary>
        public static Voe Empty
        {
            get
            {
                var voe = new Voe();
                voe.InitTimeLine();
                return voe;
            }
        }

        /// <summary>
        /// Empties the timeline and gives it a video track (0) and a word track (1).
        /// </summary>
        public void InitTimeLine()
        {
            foreach (var entry in Entries)
            {
                entry.PropertyChanged -= Entry_PropertyChanged;
            }
            Entries.Clear();
            Videos.Clear();
            Words.Clear();
            Tracks.Clear();
            Tracks.Add(new Track(TrackType.Video));
            Tracks.Add(new Track(TrackType.Word));
            RaisePropertyChanged(nameof(MaxTime));
        }

        /// <summary>
        /// A new entry goes on the video track; one read back from a saved project keeps its own.
        /// </summary>
        public void AddEntryVideo(VideoEntry entry, bool isNew)
        {
            if (isNew)
            {
                entry.TrackIndex = Tracks.IndexOf(Tracks.First(o => o.TrackType == TrackType.Video));
            }
            Videos.Add(entry);
            AddEntry(entry);
        }

        public void AddEntryWord(WordEntry word)
        {
            word.TrackIndex = Tracks.IndexOf(Tracks.First(o => o.TrackType == TrackType.Word));
            Words.Add(word);
            AddEntry(word);
        }

        private void AddEntry(Entry entry)
        {
            Entries.Add(entry);
            Tracks[entry.TrackIndex].Entries.Add(entry);
            entry.PropertyChanged += Entry_PropertyChanged;
            RaisePropertyChanged(nameof(MaxTime));
        }

        /// <summary>
        /// Removes the entry with the same Id, so a copy of it will do.
        /// </summary>
        public void RemoveEntry(Entry entry)
        {
            var cur = Entries.FirstOrDefault(o => o.Id == entry.Id);
            if (cur == null)
            {
                return;
            }
            cur.PropertyChanged -= Entry_PropertyChanged;
            Entries.Remove(cur);
            Tracks[cur.TrackIndex].Entries.Remove(cur);
            if (cur is VideoEntry video)
            {
                Videos.Remove(video);
            }
            else if (cur is WordEntry word)
            {
                Words.Remove(word);
            }
            RaisePropertyChanged(nameof(MaxTime));
        }

        private void Entry_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Entry.End))
            {
                RaisePropertyChanged(nameof(MaxTime));
            }
        }

        public static List<Voe> LoadVoe()
        {
            return JsonStore.Load<List<Voe>>(FileName);
        }

        /// <summary>
        /// Saves the project over its stored copy; the first save gives it its Id.
        /// </summary>
        public static void UpsertVoe(Voe voe)
        {
            var all = LoadVoe();
            if (voe.IsEmpty)
            {
                voe.Id = all.Count == 0 ? 1 : all.Max(o => o.Id) + 1;
            }
            all.RemoveAll(o => o.Id == voe.Id);
            all.Add(voe);
            JsonStore.Save(FileName, all);
        }

        public static void RemoveVoe(int id)
        {
            var all = LoadVoe();
            all.RemoveAll(o => o.Id == id);
            JsonStore.Save(FileName, all);
        }

        /// <summary>
        /// The clips in Start order, each from In to Out, back to back, at the given size, frame rate
        /// and bitrate, with each word drawn from its Start to its End.
        /// </summary>
        public async Task ExportVideoAsync(string file, string type, string size, int bitrate, int fps)
        {
            (int w, int h) = Util.ToSize(size);
            // pad and the yuv420p encoders need even sides, so 720x405 gives 720x404
            (w, h) = (w - w % 2, h - h % 2);
            var clips = Videos.OrderBy(o => o.Start).ToList();
            var graph = new StringBuilder();
            var concat = new StringBuilder();
            for (int i = 0; i < clips.Count; i++)
            {
                graph.Append($"[{i}:v]scale={w}:{h}:force_original_aspect_ratio=decrease,pad={w}:{h}:(ow-iw)/2:(oh-ih)/2,setsar=1,fps={fps},format=yuv420p[v{i}];");
                graph.Append(AudioFilter(i, clips[i]));
                concat.Append($"[v{i}][a{i}]");
            }
            graph.Append($"{concat}concat=n={clips.Count}:v=1:a=1[cv][outa]");
            var textFiles = new List<string>();
            var fontSize = h / 15;
            var texts = Words.Select(word =>
            {
                var textFile = Path.Combine(Path.GetTempPath(), GenerateID.Str() + ".txt");
                File.WriteAllText(textFile, word.Text ?? "");
                textFiles.Add(textFile);
                return $"drawtext=textfile='{FilterPath(textFile)}':expansion=none{FontFile()}:fontsize={fontSize}:fontcolor=white:borderw=2:x=(w-text_w)/2:y=h-text_h-{fontSize}" +
                    $":enable='between(t,{Seconds(word.Start)},{Seconds(word.End)})'";
            }).ToList();
            graph.Append(texts.Count == 0 ? ";[cv]null[outv]" : $";[cv]{string.Join(",", texts)}[outv]");
            try
            {
                await Inputs(clips)
                    .OutputToFile(file, true, options => options
                        .WithCustomArgument($"-filter_complex \"{graph}\" -map [outv] -map [outa]")
                        .ForceFormat(type.ToLower())
                        .WithVideoBitrate(bitrate)
                        .WithFramerate(fps))
                    .ProcessAsynchronously();
            }
            finally
            {
                textFiles.ForEach(File.Delete);
            }
        }

        /// <summary>
        /// The same clips' sound; the file's extension names the format (mp3 or wma).
        /// </summary>
        public async Task ExportAudioAsync(string file, int sampleRate, int channels, int bitrate)
        {
            var clips = Videos.OrderBy(o => o.Start).ToList();
            var graph = new StringBuilder();
            for (int i = 0; i < clips.Count; i++)
            {
                graph.Append(AudioFilter(i, clips[i]));
            }
            graph.Append(string.Concat(clips.Select((c, i) => $"[a{i}]")) + $"concat=n={clips.Count}:v=0:a=1[outa]");
            await Inputs(clips)
                .OutputToFile(file, true, options => options
                    .WithCustomArgument($"-filter_complex \"{graph}\" -map [outa] -ac {channels}")
                    .WithAudioSamplingRate(sampleRate)
                    .WithAudioBitrate(bitrate))
                .ProcessAsynchronously();
        }

        /// <summary>
        /// Each clip is read from In for Out - In.
        /// </summary>
        private static FFMpegArguments Inputs(List<VideoEntry> clips)
        {
            FFMpegArguments arguments = null;
            foreach (var clip in clips)
            {
                Action<FFMpegArgumentOptions> trim = options => options.Seek(clip.In).WithDuration(clip.Out - clip.In);
                arguments = arguments == null ? FFMpegArguments.FromFileInput(clip.Resource, true, trim) : arguments.AddFileInput(clip.Resource, true, trim);
            }
            return arguments;
        }

        /// <summary>
        /// The clip's sound in one format for all, or silence as long as the piece when it has none.
        /// </summary>
        private static string AudioFilter(int i, VideoEntry clip)
        {
            if (FFProbe.Analyse(clip.Resource).PrimaryAudioStream == null)
            {
                return $"anullsrc=r=44100:cl=stereo,atrim=duration={Seconds(clip.Out - clip.In)}[a{i}];";
            }
            return $"[{i}:a]aresample=44100,aformat=channel_layouts=stereo[a{i}];";
        }

        /// <summary>
        /// On Windows a font that holds Chinese, which ffmpeg may not find by itself there.
        /// </summary>
        private static string FontFile()
        {
            var font = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "msyh.ttc");
            return OperatingSystem.IsWindows() && File.Exists(font) ? $":fontfile='{FilterPath(font)}'" : "";
        }

        private static string FilterPath(string path)
        {
            return path.Replace('\\', '/').Replace(":", "\\:");
        }

        private static string Seconds(TimeSpan time)
        {
            return time.TotalSeconds.ToString(CultureInfo.InvariantCulture);
        }
    }
}
