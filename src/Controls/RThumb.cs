/*
 * Resizes a TimelineItem from its left or right edge, chosen by the thumb's HorizontalAlignment.
 * DragStarted finds the enclosing item and stores its RenderTransformOrigin and rotation angle in
 * fields. Each later DragDelta reads those fields, so a drag must start before any delta has an
 * effect. Width never shrinks below the item's MinWidth.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using VELSAZO.Editor.Core;

namespace VELSAZO.Editor.Controls
{
    public class RThumb : Thumb
    {

        public RThumb()
        {
            this.DragStarted += new DragStartedEventHandler(this.ResizeThumb_DragStarted);
            this.DragDelta += new DragDeltaEventHandler(this.ResizeThumb_DragDelta);
        }
        /// <summary>
        /// Rotation in radians, converted from the RotateTransform's degrees; 0 when the item has
        /// no rotation.
        /// </summary>
        double angle;
        Point transformOrigin;
        TimelineItem designerItem;

        private void ResizeThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            // Reassigned on every drag start, so a thumb outside any TimelineItem leaves this null
            // and its deltas do nothing.
            this.designerItem = WpfUtility.FindVisualParent<TimelineItem>(sender as RThumb);

            if (this.designerItem != null)
            {
                this.transformOrigin = this.designerItem.RenderTransformOrigin;

                if (this.designerItem.RenderTransform is System.Windows.Media.RotateTransform rotateTransform)
                {
                    this.angle = rotateTransform.Angle * Math.PI / 180.0;
                }
                else
                {
                    this.angle = 0.0d;
                }
            }
        }

        private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (this.designerItem != null)
            {
                switch (this.HorizontalAlignment)
                {
                    case HorizontalAlignment.Left:
                        {
                            // Caps the shrink at ActualWidth minus MinWidth: width 100, MinWidth
                            // 20 and a change of 90 give 80. At angle 0 the cosine is 1 and the
                            // origin term vanishes. Left then moves by exactly 80 while width
                            // drops by 80, so the right edge stays fixed.
                            var deltaHorizontal = Math.Min(e.HorizontalChange, this.designerItem.ActualWidth - this.designerItem.MinWidth);
                            double left = Canvas.GetLeft(this.designerItem) + deltaHorizontal * Math.Cos(this.angle) + this.transformOrigin.X * deltaHorizontal * (1 - Math.Cos(this.angle));
                            // The start never goes below Min, and the width grows only by what
                            // the start really moved.
                            if (left < designerItem.Min)
                            {
                                deltaHorizontal += designerItem.Min - left;
                                left = designerItem.Min;
                            }
                            Canvas.SetLeft(this.designerItem, left);
                            this.designerItem.Width -= deltaHorizontal;
                            break;
                        }
                    case HorizontalAlignment.Right:
                        {
                            // The sign is flipped because dragging right grows the item. A change
                            // of 30 gives -30, so width rises by 30 and, at angle 0, left stays
                            // where it is; left is then capped at Max.
                            var deltaHorizontal = Math.Min(-e.HorizontalChange, this.designerItem.ActualWidth - this.designerItem.MinWidth);
                            double left = Canvas.GetLeft(this.designerItem) + deltaHorizontal * this.transformOrigin.X * (1 - Math.Cos(this.angle));
                            if (left > designerItem.Max)
                            {
                                left = designerItem.Max;
                            }
                            Canvas.SetLeft(this.designerItem, left);
                            this.designerItem.Width -= deltaHorizontal;
                            break;
                        }
                }
            }
            // Marks every delta as handled, even when no item was found.
            e.Handled = true;
        }

    }


}
