/*
 * A list item placed on a Canvas that carries the horizontal bounds and drag permission read by
 * MThumb and RThumb. When its template thumb is pressed, the item selects itself and publishes a
 * GoToStartTime message through the Reactive.Bindings MessageBroker.
 */
using Reactive.Bindings.Notifiers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using VELSAZO.Editor.Core;

namespace VELSAZO.Editor.Controls
{
    public class TimelineItem : ListBoxItem
    {
        /// <summary>
        /// Min and Max both default to 0, so until they are set MThumb only accepts a left of
        /// exactly 0.
        /// </summary>
        public static readonly DependencyProperty MinProperty =
           DependencyProperty.RegisterAttached("Min", typeof(double), typeof(TimelineItem), new UIPropertyMetadata(0.0));

        /// <summary>
        /// Registered as attached but exposed as an instance property. The setter uses
        /// SetCurrentValue, so a binding on Min survives.
        /// </summary>
        public double Min { get => (double)GetValue(MinProperty); set => SetCurrentValue(MinProperty, value); }

        public static readonly DependencyProperty MaxProperty =
            DependencyProperty.RegisterAttached("Max", typeof(double), typeof(TimelineItem), new UIPropertyMetadata(0.0));
        public double Max { get => (double)GetValue(MaxProperty); set => SetCurrentValue(MaxProperty, value); }

        /// <summary>
        /// Defaults to true. MThumb skips moving when this is false, while RThumb does not read it.
        /// </summary>
        public static readonly DependencyProperty CanDragProperty =
            DependencyProperty.RegisterAttached("CanDrag", typeof(bool), typeof(TimelineItem), new UIPropertyMetadata(true));
        public bool CanDrag { get => (bool)GetValue(CanDragProperty); set => SetCurrentValue(CanDragProperty, value); }


        MThumb thumb;
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template must contain PART_Thumb as an MThumb, because it is subscribed without
            // a null check.
            this.thumb = this.GetTemplateChild("PART_Thumb") as MThumb;
            // The preview handler runs before the thumb starts its own drag handling.
            this.thumb.PreviewMouseLeftButtonDown += Thumb_PreviewMouseLeftButtonDown;
        }

        private void Thumb_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.IsSelected = true;
            // Published on every press, before any drag begins.
            MessageBroker.Default.Publish("GoToStartTime");
        }

        private void MoveThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            TimelineItem designerItem = this;
            if (designerItem != null)
            {
                Point dragDelta = new Point(e.HorizontalChange, e.VerticalChange);

                if (designerItem.RenderTransform is RotateTransform t)
                {
                    dragDelta = t.Transform(dragDelta);
                }

                var x = Canvas.GetLeft(designerItem) + dragDelta.X;

                if (x >= Min && x <= Max)
                {
                    Canvas.SetLeft(designerItem, x);
                }
            }
        }
    }

}
