/*
 * Defines the list item that hosts a draggable word. It carries Min, Max and CanDrag as dependency
 * properties and hooks its template's thumb so that pressing the thumb selects the item, while the
 * thumb's drag handler reads CanDrag to decide whether to move it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VELSAZO.Editor.Controls;
using VELSAZO.Editor.Core;

namespace VELSAZO.Editor.Controls
{
    public class WordItem : ListBoxItem
    {
        /// <summary>
        /// Registered as attached, so these values can be set on any element; Min and Max both
        /// default to 0.
        /// </summary>
        public static readonly DependencyProperty MinProperty =
            DependencyProperty.RegisterAttached("Min", typeof(double), typeof(WordItem), new UIPropertyMetadata((double)0));

        public static readonly DependencyProperty MaxProperty =
            DependencyProperty.RegisterAttached("Max", typeof(double), typeof(WordItem), new UIPropertyMetadata((double)0));

        /// <summary>
        /// Defaults to true, so items move unless CanDrag is set to false.
        /// </summary>
        public static readonly DependencyProperty CanDragProperty =
             DependencyProperty.RegisterAttached("CanDrag", typeof(bool), typeof(WordItem), new UIPropertyMetadata(true));

        public double Min
        {
            get { return (double)GetValue(MinProperty); }
            // SetCurrentValue changes the value without removing a binding or style setter that
            // supplies it.
            set { SetCurrentValue(MinProperty, value); }
        }

        public double Max
        {
            get { return (double)GetValue(MaxProperty); }
            set { SetCurrentValue(MaxProperty, value); }
        }

        public bool CanDrag
        {
            get { return (bool)GetValue(CanDragProperty); }
            set { SetCurrentValue(CanDragProperty, value); }
        }

        /// <summary>
        /// Assigned in OnApplyTemplate and null until a template is applied.
        /// </summary>
        private WMThumb thumb;
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template must provide a WMThumb named PART_Thumb; otherwise thumb is null and
            // the next line throws.
            thumb = GetTemplateChild("PART_Thumb") as WMThumb;
            thumb.PreviewMouseLeftButtonDown += Thumb_PreviewMouseLeftButtonDown;
        }

        private void Thumb_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handling the preview event selects the item before the thumb starts its drag.
            this.IsSelected = true;
        }

    }
}
