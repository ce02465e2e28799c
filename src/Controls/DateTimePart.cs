namespace VELSAZO.Editor.Controls
{
    /// <summary>
    /// The kind of one segment of a date/time text.
    /// </summary>
    internal enum DateTimePart
    {
        Year,
        Month,
        Day,
        Hour,
        Minute,
        Second,
        Millisecond,
        Other
    }
}
