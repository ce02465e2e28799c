using System.Collections.ObjectModel;
using VELSAZO.Editor.Core;

namespace VELSAZO.Editor.Entities
{
    /// <summary>
    /// One row of the timeline. A locked track's entries cannot be removed.
    /// </summary>
    public class Track : BindableBase
    {
        private bool isLock;

        public Track(TrackType trackType)
        {
            TrackType = trackType;
        }

        public TrackType TrackType { get; }

        public bool IsLock { get => isLock; set => SetProperty(ref isLock, value); }

        public ObservableCollection<Entry> Entries { get; } = new ObservableCollection<Entry>();
    }
}
