// Stand-in for the FFME media element, which is not served here: WPF's own MediaElement, paused,
// showing the frame at Position. The editor plays the sound itself, so the picture is muted.
using System;
using System.Threading.Tasks;
using System.Windows;
using Unosquare.FFME.Common;

namespace Unosquare.FFME
{
    public class MediaElement : System.Windows.Controls.MediaElement
    {
        public static event EventHandler<MediaLogMessageEventArgs> FFmpegMessageLogged;

        public MediaElement()
        {
            LoadedBehavior = System.Windows.Controls.MediaState.Manual;
            ScrubbingEnabled = true;
            IsMuted = true;
        }

        public TimeSpan? PlaybackEndTime => NaturalDuration.HasTimeSpan ? NaturalDuration.TimeSpan : (TimeSpan?)null;

        /// <summary>
        /// Completes when the media has opened, and throws when it fails.
        /// </summary>
        public Task Open(IMediaInputStream stream)
        {
            var opened = new TaskCompletionSource<bool>();
            RoutedEventHandler onOpened = null;
            EventHandler<ExceptionRoutedEventArgs> onFailed = null;
            onOpened = (s, e) =>
            {
                MediaOpened -= onOpened;
                MediaFailed -= onFailed;
                opened.TrySetResult(true);
            };
            onFailed = (s, e) =>
            {
                MediaOpened -= onOpened;
                MediaFailed -= onFailed;
                FFmpegMessageLogged?.Invoke(this, new MediaLogMessageEventArgs(MediaLogMessageType.Error, e.ErrorException.Message));
                opened.TrySetException(e.ErrorException);
            };
            MediaOpened += onOpened;
            MediaFailed += onFailed;
            var position = Position;
            Source = stream.StreamUri;
            Pause();
            Position = position;
            return opened.Task;
        }
    }
}
