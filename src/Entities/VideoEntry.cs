/*
 * A timeline entry for one video clip, with its library id, thumbnail, shape and seek settings;
 * every setter goes through the inherited SetProperty.
 */
using System;

namespace VELSAZO.Editor.Entities
{
    public class VideoEntry : Entry
    {
        private string resource;
        private int vFileId;
        private bool seekable;
        private string thumb;
        private double aspectRatio;
        private TimeSpan positionStep;

        public VideoEntry()
        {
            // Set in the constructor, so every VideoEntry, however it is created, starts as a
            // Video-track entry.
            TrackType = TrackType.Video;
        }

        /// <summary>
        /// The clip's file.
        /// </summary>
        public string Resource { get => resource; set => SetProperty(ref resource, value); }

        public int VFileId { get => vFileId; set => SetProperty(ref vFileId, value); }

        public bool Seekable { get => seekable; set => SetProperty(ref seekable, value); }

        public string Thumb { get => thumb; set => SetProperty(ref thumb, value); }

        public double AspectRatio { get => aspectRatio; set => SetProperty(ref aspectRatio, value); }

        public TimeSpan PositionStep { get => positionStep; set => SetProperty(ref positionStep, value); }

        /// <summary>
        /// This hides the base Clone rather than overriding it, so a call through an Entry
        /// reference runs the base method instead. The cast needs base.Clone to return a
        /// VideoEntry.
        /// </summary>
        public new VideoEntry Clone()
        {
            return (VideoEntry)base.Clone();
        }
    }
}
