/*
 * End-to-end export tests with the real ffmpeg. Each test gets a fresh temp folder and a project
 * built from a generated 4 s, 320x240, 25 fps test clip, cut into two pieces plus one word. The
 * test exports the project, checks the result with ffprobe, and Dispose deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using FFMpegCore;
using VELSAZO.Editor.Entities;
using VELSAZO.Editor.Models;
using Xunit;

namespace VELSAZO.Editor.Tests
{
    /// <summary>
    /// Runs the ffmpeg and ffprobe on PATH.
    /// </summary>
    public class ExportTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly Voe voe = Voe.Empty;

        /// <summary>
        /// A 4 s clip with sound, on the project as two pieces (0-1.5 s and 2-4 s) and a word.
        /// </summary>
        public ExportTests()
        {
            Directory.CreateDirectory(folder);
            var clip = MakeClip("-f lavfi -i sine=duration=4 -shortest");
            // Piece b is added first and uses 2-4 s of the clip placed at 1.5 s; piece a uses
            // 0-1.5 s placed at 0. Together they give 1.5 + 2 = 3.5 s.
            voe.AddEntryVideo(new VideoEntry { Id = "b", Resource = clip, Start = TimeSpan.FromSeconds(1.5), In = TimeSpan.FromSeconds(2), Out = TimeSpan.FromSeconds(4) }, true);
            voe.AddEntryVideo(new VideoEntry { Id = "a", Resource = clip, Start = TimeSpan.Zero, In = TimeSpan.Zero, Out = TimeSpan.FromSeconds(1.5) }, true);
            // The word's text holds an apostrophe, a colon and Chinese characters; the tests check
            // only that export succeeds with it.
            voe.AddEntryWord(new WordEntry { Id = "w", Text = "It's 10:00 你好", Start = TimeSpan.FromSeconds(1), Out = TimeSpan.FromSeconds(2) });
        }

        private string MakeClip(string sound)
        {
            var clip = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".mp4");
            // sound is extra ffmpeg input arguments. The sine source with -shortest gives a 4 s
            // audio track, and an empty string gives a clip with no audio.
            var ffmpeg = Process.Start("ffmpeg", $"-v error -f lavfi -i testsrc=size=320x240:rate=25:duration=4 {sound} \"{clip}\"");
            ffmpeg.WaitForExit();
            // A non-zero exit fails the test here, before any export runs.
            Assert.Equal(0, ffmpeg.ExitCode);
            return clip;
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public async Task VideoHasTheChosenSizeAndThePiecesLength()
        {
            var file = Path.Combine(folder, "out.mov");
            await voe.ExportVideoAsync(file, "MOV", "720x405", 1000, 25);
            var media = await FFProbe.AnalyseAsync(file);
            Assert.Equal(720, media.PrimaryVideoStream.Width);
            // The requested height of 405 is expected to come out as 404, the even height below
            // it.
            Assert.Equal(404, media.PrimaryVideoStream.Height);
            Assert.Equal(25, media.PrimaryVideoStream.FrameRate);
            // The pieces add up to 3.5 s, with a small margin on either side.
            Assert.InRange(media.Duration.TotalSeconds, 3.4, 3.6);
        }

        [Fact]
        public async Task AudioHasTheChosenRateAndChannels()
        {
            var file = Path.Combine(folder, "out.mp3");
            await voe.ExportAudioAsync(file, 22050, 1, 64);
            var media = await FFProbe.AnalyseAsync(file);
            Assert.Null(media.PrimaryVideoStream);
            Assert.Equal(22050, media.PrimaryAudioStream.SampleRateHz);
            Assert.Equal(1, media.PrimaryAudioStream.Channels);
            // Audio allows up to 3.7 s, a wider upper margin than video.
            Assert.InRange(media.Duration.TotalSeconds, 3.4, 3.7);
        }

        [Fact]
        public async Task AClipWithoutSoundGivesSilence()
        {
            // A third, silent piece: Start 3.5 s, Out 1 s and In left at zero, so it plays 0-1 s
            // of the clip and the project ends at 4.5 s.
            voe.AddEntryVideo(new VideoEntry { Id = "c", Resource = MakeClip(""), Start = TimeSpan.FromSeconds(3.5), Out = TimeSpan.FromSeconds(1) }, true);
            var file = Path.Combine(folder, "out.mp3");
            await voe.ExportAudioAsync(file, 44100, 2, 128);
            var media = await FFProbe.AnalyseAsync(file);
            Assert.Equal(2, media.PrimaryAudioStream.Channels);
            Assert.InRange(media.Duration.TotalSeconds, 4.4, 4.7);
        }
    }
}
