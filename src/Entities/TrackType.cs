/*
 * The two kinds of track an entry can sit on.
 */
namespace VELSAZO.Editor.Entities
{
    public enum TrackType
    {
        Video,
        Word
    }
}
