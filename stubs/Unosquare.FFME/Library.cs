// Stand-in for the FFME media library, which is not served here: it keeps the settings that the
// editor makes and checks that the ffmpeg folder is there; playback is WPF's own (MediaElement).
using System.IO;
using System.Threading.Tasks;

namespace Unosquare.FFME
{
    public enum FFmpegLoadMode
    {
        FullFeatures
    }

    public static class Library
    {
        public static string FFmpegDirectory { get; set; }

        public static FFmpegLoadMode FFmpegLoadModeFlags { get; set; }

        public static bool EnableWpfMultiThreadedVideo { get; set; }

        /// <summary>
        /// Fails when FFmpegDirectory holds no ffmpeg program.
        /// </summary>
        public static Task LoadFFmpegAsync()
        {
            return Task.Run(() =>
            {
                if (!File.Exists(Path.Combine(FFmpegDirectory, "ffmpeg.exe")) && !File.Exists(Path.Combine(FFmpegDirectory, "ffmpeg")))
                    throw new FileNotFoundException("ffmpeg was not found.", FFmpegDirectory);
            });
        }
    }
}
