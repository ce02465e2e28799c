// Part of the FFME stand-in: the event arguments and states that the editor's handlers read.
using System;

namespace Unosquare.FFME.Common
{
    public enum MediaLogMessageType
    {
        Warning,
        Error
    }

    /// <summary>
    /// This stub has only Close and Stop, while the FFME enum also has Play and Pause states.
    /// </summary>
    public enum MediaPlaybackState
    {
        Close,
        Stop
    }

    public class MediaLogMessageEventArgs : EventArgs
    {
        public MediaLogMessageEventArgs(MediaLogMessageType messageType, string message)
        {
            MessageType = messageType;
            Message = message;
        }

        public MediaLogMessageType MessageType { get; }

        public string Message { get; }
    }

    public class MediaStateChangedEventArgs : EventArgs
    {
        public MediaStateChangedEventArgs(MediaPlaybackState mediaState)
        {
            MediaState = mediaState;
        }

        public MediaPlaybackState MediaState { get; }
    }
}
