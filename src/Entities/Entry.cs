using System;
using Newtonsoft.Json;
using VELSAZO.Editor.Core;

namespace VELSAZO.Editor.Entities
{
    /// <summary>
    /// A piece on the timeline: it starts at Start and shows its source from In to Out.
    /// </summary>
    public class Entry : BindableBase
    {
        private string id;
        private TimeSpan start;
        private TimeSpan inPoint;
        private TimeSpan outPoint;
        private TrackType trackType;
        private int trackIndex;
        private string title;

        public string Id { get => id; set => SetProperty(ref id, value); }

        public TimeSpan Start
        {
            get => start;
            set { if (SetProperty(ref start, value)) RaisePropertyChanged(nameof(End)); }
        }

        public TimeSpan In
        {
            get => inPoint;
            set { if (SetProperty(ref inPoint, value)) RaisePropertyChanged(nameof(End)); }
        }

        public TimeSpan Out
        {
            get => outPoint;
            set { if (SetProperty(ref outPoint, value)) RaisePropertyChanged(nameof(End)); }
        }

        [JsonIgnore]
        public TimeSpan End => Start + Out - In;

        public TrackType TrackType { get => trackType; set => SetProperty(ref trackType, value); }

        /// <summary>
        /// Index of the entry's track in Voe.Tracks.
        /// </summary>
        public int TrackIndex { get => trackIndex; set => SetProperty(ref trackIndex, value); }

        public string Title { get => title; set => SetProperty(ref title, value); }

        /// <summary>
        /// A copy of the values alone, with no one listening to it.
        /// </summary>
        public Entry Clone()
        {
            return (Entry)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(this), GetType());
        }
    }
}
