/*
 * Hosts a timeline with header and content areas whose scrolling is driven by two template
 * scrollbars rather than by the mouse wheel. Changes to Maximum or TickFrequency recompute Twidth
 * and the shared Config.Instance.Swidth scale. OnApplyTemplate looks up the named parts. It wires
 * the vertical scrollbar to both vertical scroll viewers, which keeps them at the same offset, and
 * the horizontal scrollbar to the horizontal viewer.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using VELSAZO.Editor.Core;

namespace VELSAZO.Editor.Controls
{
    public class TimeLine : ContentControl
    {
        public object Cont
        {
            get => GetValue(ContProperty);
            set => SetValue(ContProperty, value);
        }


        private ScrollViewer scrollViewerHorizontal;
        private ScrollViewer scrollViewerVertical;
        private ScrollViewer scrollViewerVertical2;
        private ScrollBar scrollBarVertical;
        private ScrollBar scrollBarHorizontal;

        public static readonly DependencyProperty ContProperty = DependencyProperty.Register("Cont", typeof(object), typeof(TimeLine), new PropertyMetadata(null));


        public object Header
        {
            get => GetValue(HeaderProperty);
            // SetCurrentValue changes the value without replacing a binding or style setter on
            // Header.
            set => SetCurrentValue(HeaderProperty, value);
        }

        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(TimeLine));




        /// <summary>
        /// Maximum and TickFrequency share this recalculation, since Twidth depends on both.
        /// </summary>
        private static void OnTickFrequencyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TimeLine).GetTwidth();
        }

        [Bindable(true)]
        public double TickFrequency
        {
            get => (double)GetValue(TickFrequencyProperty);
            set => SetValue(TickFrequencyProperty, value);
        }

        public static readonly DependencyProperty TickFrequencyProperty = DependencyProperty.Register("TickFrequency", typeof(double), typeof(TimeLine), new PropertyMetadata(1.0, OnTickFrequencyChanged));


        [Bindable(true)]
        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        private static void OnMaximumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TimeLine).GetTwidth();
        }

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(TimeLine), new FrameworkPropertyMetadata(0.0, OnMaximumChanged));



        [Bindable(true)]
        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(TimeLine), new FrameworkPropertyMetadata(0.0));




        /// <summary>
        /// Read-only from outside; only GetTwidth sets it.
        /// </summary>
        public double Twidth { get => (double)GetValue(TwidthProperty); private set => SetCurrentValue(TwidthProperty, value); }

        public static readonly DependencyProperty TwidthProperty = DependencyProperty.Register("Twidth", typeof(double), typeof(TimeLine));

        /// <summary>
        /// Twidth is ten units per tick. Maximum 60 and TickFrequency 0.5 give 60 / 0.5 * 10 =
        /// 1200, and Swidth becomes 10 / 0.5 = 20. Both values stay unchanged while Maximum or
        /// TickFrequency is zero or negative.
        /// </summary>
        public void GetTwidth()
        {
            // Skips the update while ActualWidth is below 156. That includes a control not yet
            // laid out, whose ActualWidth is 0.
            if (ActualWidth - 156 < 0)
            {
                return;
            }
            if (Maximum > 0f && TickFrequency > 0f)
            {
                Twidth = this.Maximum / this.TickFrequency * 10;
                Config.Instance.Swidth = 10 / this.TickFrequency;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Each part is cast with as. The two scrollbars and both vertical viewers are then
            // used without a null check, so a template missing any of them, or supplying another
            // type, throws in this method.
            this.scrollViewerHorizontal = this.GetTemplateChild("PART_ScrollViewer_Horizontal") as ScrollViewer;
            this.scrollViewerVertical = this.GetTemplateChild("PART_ScrollViewer_Vertical") as ScrollViewer;
            this.scrollViewerVertical2 = this.GetTemplateChild("PART_ScrollViewer_Vertical2") as ScrollViewer;

            this.scrollBarVertical = this.GetTemplateChild("PART_VerticalScrollBar") as ScrollBar;
            this.scrollBarHorizontal = this.GetTemplateChild("PART_HorizontalScrollBar") as ScrollBar;

            this.scrollBarVertical.ValueChanged += ScrollVerticalChanged;
            this.scrollBarHorizontal.ValueChanged += ScrollHorizontalChanged;


            // Marking the wheel event handled on both vertical viewers stops the mouse wheel from
            // scrolling them.
            this.scrollViewerVertical2.PreviewMouseWheel += ScrollViewerVertical2_PreviewMouseWheel;
            this.scrollViewerVertical.PreviewMouseWheel += ScrollViewerVertical2_PreviewMouseWheel;

        }

        /// <summary>
        /// Scrolls only PART_ScrollViewer_Vertical, without touching the scrollbar or the second
        /// vertical viewer.
        /// </summary>
        public void ScrollToVerticalOffset(double value)
        {
            scrollViewerVertical.ScrollToVerticalOffset(value);
        }

        private void ScrollViewerVertical2_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        private void ScrollVerticalChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Both vertical viewers get the same offset so the two stay in step.
            this.scrollViewerVertical.ScrollToVerticalOffset(e.NewValue);
            this.scrollViewerVertical2.ScrollToVerticalOffset(e.NewValue);
        }

        private void ScrollHorizontalChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this.scrollViewerHorizontal.ScrollToHorizontalOffset(e.NewValue);
        }
    }

}
