/*
 * Moves a TimelineItem sideways on its Canvas while its inner MThumb is dragged. Each DragDelta
 * finds the enclosing TimelineItem in the visual tree and turns the mouse change by the item's
 * rotation, if it has one. It then applies the new Canvas.Left only when the value falls within
 * the item's Min and Max.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using VELSAZO.Editor.Core;

namespace VELSAZO.Editor.Controls
{
    public class MThumb:Thumb
    {
        public MThumb()
        {
            this.DragDelta += new DragDeltaEventHandler(this.MoveThumb_DragDelta);
        }


        private void MoveThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            TimelineItem designerItem = WpfUtility.FindVisualParent<TimelineItem>(sender as MThumb);
            if (designerItem != null && designerItem.CanDrag)
            {
                Point dragDelta = new Point(e.HorizontalChange, e.VerticalChange);

                if (designerItem.RenderTransform is RotateTransform t)
                {
                    dragDelta = t.Transform(dragDelta);
                }

                var x = Canvas.GetLeft(designerItem) + dragDelta.X;

                if (x < 0)
                {
                    x = 0;
                }

                // An out-of-range x is dropped, not clamped. With Min 0 and Max 100, a move to 120
                // leaves the item where it was.
                if (x >= designerItem.Min && x <= designerItem.Max)
                {
                    Canvas.SetLeft(designerItem, x);
                }
            }
        }
    }
}
