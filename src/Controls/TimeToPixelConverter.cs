using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace VELSAZO.Editor.Controls
{
    /// <summary>
    /// Places time on the timeline: (time, TickFrequency) gives its x, (from, to, TickFrequency)
    /// the width between them. A time is a TimeSpan or seconds; a tick is 10 px wide, as in
    /// TimeLine.GetTwidth.
    /// </summary>
    public class TimeToPixelConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var tickFrequency = values.Last() as double?;
            if (values.Any(o => o == DependencyProperty.UnsetValue) || !(tickFrequency > 0))
            {
                return 0.0;
            }
            var seconds = values.Length == 3 ? Seconds(values[1]) - Seconds(values[0]) : Seconds(values[0]);
            return seconds * 10 / tickFrequency.Value;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static double Seconds(object time)
        {
            return time is TimeSpan span ? span.TotalSeconds : (double)time;
        }
    }
}
