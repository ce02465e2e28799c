/*
 * Moves a word item vertically on its canvas while this thumb is dragged. Each drag delta goes to
 * the enclosing WordItem, if that item allows dragging, is turned by the item's rotation when it
 * has one, and only its vertical part is added to Canvas.Top.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using VELSAZO.Editor.Core;

namespace VELSAZO.Editor.Controls
{
    public class WMThumb : Thumb
    {
        public WMThumb()
        {
            DragDelta += MoveThumb_DragDelta;
        }

        private void MoveThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var item = (sender as WMThumb).FindVisualParent<WordItem>();
            if (item != null && item.CanDrag)
            {
                Point dragDelta = new Point(e.HorizontalChange, e.VerticalChange);

                RotateTransform rotateTransform = item.RenderTransform as RotateTransform;
                if (rotateTransform != null)
                {
                    // Rotates the delta by the item's angle; for example, a 90° rotation turns a
                    // (10, 0) drag into about (0, 10).
                    dragDelta = rotateTransform.Transform(dragDelta);
                }

                // The horizontal part is dropped, so Canvas.Left never changes here.
                Canvas.SetTop(item, Canvas.GetTop(item) + dragDelta.Y);
            }
        }
    }
}
