using System;
using FFMpegCore;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace VELSAZO.Editor.Models
{
    /// <summary>
    /// The sound of one timeline piece, played from its clip between In and Out. A clip without
    /// sound plays nothing.
    /// </summary>
    public class AudioPlayer
    {
        private readonly string resource;
        private readonly TimeSpan inPoint;
        private readonly TimeSpan outPoint;
        private readonly bool hasSound;
        private MediaFoundationReader reader;
        private WaveOut output;

        public AudioPlayer(string resource, TimeSpan inPoint, TimeSpan outPoint)
        {
            this.resource = resource;
            this.inPoint = inPoint;
            this.outPoint = outPoint;
            hasSound = FFProbe.Analyse(resource).PrimaryAudioStream != null;
        }

        /// <summary>
        /// The media time that the timeline last asked for.
        /// </summary>
        public TimeSpan CPos { get; set; }

        /// <summary>
        /// Starts at media time at when stopped; a running playback is left alone.
        /// </summary>
        public void Play(TimeSpan at)
        {
            if (output != null && output.PlaybackState == PlaybackState.Playing)
            {
                return;
            }
            Stop();
            if (at < inPoint)
            {
                at = inPoint;
            }
            if (at >= outPoint || !hasSound)
            {
                return;
            }
            reader = new MediaFoundationReader(resource) { CurrentTime = at };
            output = new WaveOut();
            output.Init(new OffsetSampleProvider(reader.ToSampleProvider()) { Take = outPoint - at });
            output.Play();
        }

        public void Stop()
        {
            output?.Stop();
            output?.Dispose();
            reader?.Dispose();
            output = null;
            reader = null;
        }
    }
}
