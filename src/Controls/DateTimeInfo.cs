/*
 * Plain record of settable properties describing one span of date/time text: content, format,
 * start, length, part kind and read-only flag.
 */
namespace VELSAZO.Editor.Controls
{
    internal class DateTimeInfo
    {
        public string Content { get; set; }
        public string Format { get; set; }
        public bool IsReadOnly { get; set; }
        public int Length { get; set; }
        public int StartPosition { get; set; }
        public DateTimePart Type { get; set; }
    }
}
