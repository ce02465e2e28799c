namespace VELSAZO.Editor.Entities
{
    /// <summary>
    /// A subtitle word, shown over the picture while Show is true.
    /// </summary>
    public class WordEntry : Entry
    {
        private bool isNull;
        private string text;
        private bool show;

        public WordEntry()
        {
            TrackType = TrackType.Word;
        }

        /// <summary>
        /// A new empty word each time, since the editor types into it.
        /// </summary>
        public static WordEntry Null => new WordEntry { IsNull = true };

        /// <summary>
        /// True until the word is put on the timeline.
        /// </summary>
        public bool IsNull { get => isNull; set => SetProperty(ref isNull, value); }

        public string Text { get => text; set => SetProperty(ref text, value); }

        public bool Show { get => show; set => SetProperty(ref show, value); }

        public new WordEntry Clone()
        {
            return (WordEntry)base.Clone();
        }
    }
}
