/*
 * Draws a horizontal time ruler with a tick every 10 pixels, each worth TickFrequency seconds, and
 * every tenth tick taller and labelled hh:mm:ss. Changing TickFrequency calls ResetTimeRule, which
 * invalidates the visual so WPF runs OnRender again with its own context.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VELSAZO.Editor.Controls
{
    public class TimeRule : Control
    {
        /// <summary>
        /// Fixed pixel spacing between ticks, while TickFrequency sets the seconds one spacing
        /// stands for, so the default 6 gives 0.6 s per pixel.
        /// </summary>
        readonly double tickFrequencySize = 10;
        public static readonly DependencyProperty TickFrequencyProperty =
            DependencyProperty.Register(
                "TickFrequency",
                typeof(double),
                typeof(TimeRule),
                new PropertyMetadata(6d, new PropertyChangedCallback(OnTickFrequencyChanged))
                );

        private readonly DrawingGroup backingStore = new DrawingGroup();

        public TimeRule()
        {

        }
        /// <summary>
        /// Renders once into backingStore, then InvalidateVisual queues a normal OnRender, and
        /// Close finishes the drawing group's content.
        /// </summary>
        public void ResetTimeRule()
        {
            var drawingContext = backingStore.Open();
            OnRender(drawingContext);
            InvalidateVisual();
            drawingContext.Close();
        }
        public double TickFrequency
        {
            get { return (double)GetValue(TickFrequencyProperty); }
            // SetCurrentValue changes the effective value without replacing a binding or local
            // value set on the property.
            set { SetCurrentValue(TickFrequencyProperty, value); }
        }

        private static void OnTickFrequencyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TimeRule).ResetTimeRule();
        }

        protected override void OnRender(DrawingContext dc)
        {
            // Before layout the width is 0, so nothing is drawn.
            if (ActualWidth == 0)
            {
                return;
            }

            // Width 95 gives count 10, and the inclusive loop draws 11 ticks at x = 0 to 100,
            // reaching past the right edge.
            int count = Convert.ToInt32(Math.Ceiling(ActualWidth / tickFrequencySize));

            Brush currentBrush = Foreground;
            Pen currentPen = new Pen(currentBrush, 0.5d);

            TimeSpan startTime = TimeSpan.Zero;
            double currentOffset = 0;

            Typeface typeface = new Typeface("Verdana");
            int actualHeight = Convert.ToInt32(ActualHeight);
            int textHeight = actualHeight - 10;
            int tickHeight = actualHeight - 5;

            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                for (int i = 0; i <= count; i++)
                {
                    // With the default 6, the labels at i = 0, 10 and 20 read 00:00:00, 00:01:00
                    // and 00:02:00.
                    if (i % 10 == 0)
                    {
                        FormattedText text = new FormattedText(
                            (startTime + TimeSpan.FromSeconds(TickFrequency * i)).ToString(@"hh\:mm\:ss"),
                            CultureInfo.CurrentCulture,
                            FlowDirection.LeftToRight,
                            typeface,
                            12,
                            currentBrush);
                        // The text's bottom sits one pixel above textHeight, which is the top of
                        // the long tick.
                        dc.DrawText(text, new Point(currentOffset - 1, textHeight - text.Height - 1));

                        context.BeginFigure(new Point(currentOffset, actualHeight), false, false);
                        context.LineTo(new Point(currentOffset, textHeight), true, false);
                    }
                    else
                    {
                        context.BeginFigure(new Point(currentOffset, actualHeight), false, false);
                        context.LineTo(new Point(currentOffset, tickHeight), true, false);
                    }
                    // The offset advances after drawing, so the first tick sits at x = 0, where the
                    // timeline puts time 0.
                    currentOffset += tickFrequencySize;
                }
            }

            // All ticks share one geometry stroked once by the 0.5 px pen, and the figures are
            // unfilled, so the brush fills nothing.
            dc.DrawGeometry(currentBrush, currentPen, geometry);
        }
    }
}
