/*
 * Defines an attached bool property, UseShiftWheel. When it is set to true on a UIElement, Shift
 * plus the mouse wheel scrolls a ScrollViewer found inside that element horizontally. The
 * property-changed callback adds or removes a PreviewMouseWheel handler, and the handler scrolls
 * one line left or right and marks the event handled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RalleRa
{
    public static partial class ScrollViewerHelper
    {
        public static readonly DependencyProperty UseShiftWheelProperty = DependencyProperty.RegisterAttached("UseShiftWheel", typeof(bool), typeof(ScrollViewerHelper), new PropertyMetadata(false, UseShiftWheelPropertyChangedCallback));

        public static void SetUseShiftWheel(UIElement uiElement, bool value)
        {
            uiElement.SetValue(UseShiftWheelProperty, value);
        }

        public static bool GetUseShiftWheel(UIElement uiElement)
        {
            return (bool)uiElement.GetValue(UseShiftWheelProperty);
        }

        private static void uiElement_PreviewMouseWheel(object sender, MouseWheelEventArgs eventArgs)
        {
            var scrollViewer = FindDescendant<ScrollViewer>((UIElement)sender);
            if (scrollViewer == null)
                return;

            // Only Shift alone counts: Shift with Ctrl or Alt leaves the wheel to normal handling.
            if (Keyboard.Modifiers != ModifierKeys.Shift)
                return;

            // Wheel down (negative Delta) scrolls right. Marking the preview event handled stops
            // the ScrollViewer from also scrolling vertically.
            if (eventArgs.Delta < 0)
                scrollViewer.LineRight();
            else 
                scrollViewer.LineLeft();

            eventArgs.Handled = true;
        }

        private static void UseShiftWheelPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var uiElement = dependencyObject as UIElement;
            if (uiElement == null)
                throw new Exception("Attached property must be used with UIElement.");

            // WPF calls this callback only when the value changes, so the handler is added once on
            // false-to-true and removed on true-to-false.
            if ((bool)e.NewValue)
                uiElement.PreviewMouseWheel += uiElement_PreviewMouseWheel;
            else
                uiElement.PreviewMouseWheel -= uiElement_PreviewMouseWheel;
        }
    }
}
