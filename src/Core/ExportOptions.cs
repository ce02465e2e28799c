namespace VELSAZO.Editor.Core
{
    public enum VideoQuality
    {
        High,
        Fast
    }

    /// <summary>
    /// The name, in lower case, is the exported file's extension.
    /// </summary>
    public enum AudioType
    {
        MP3,
        WMA
    }
}
