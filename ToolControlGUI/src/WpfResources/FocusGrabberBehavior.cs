using System.Windows;
using System.Windows.Input;

namespace ToolControlGUI.WpfResources
{
    /// <summary>
    /// 
    /// This is really a WPF thing, IsFocused on FrameworkElements is still poorly named.
    /// It really means "NextElementGetsFocused" via TAB or arrows.
    /// 
    /// This is the right way to grab keyboard focus for a given element.
    /// 
    /// </summary>
    public static class FocusGrabberBehavior
    {
        public static bool GetFocusAtNew(DependencyObject obj)
        {
            return (bool)obj.GetValue(FocusAtNewProperty);
        }

        public static void SetFocusAtNew(DependencyObject obj, bool value)
        {
            obj.SetValue(FocusAtNewProperty, value);
        }

        public static readonly DependencyProperty FocusAtNewProperty =
            DependencyProperty.RegisterAttached("FocusAtNew", typeof(bool), typeof(FocusGrabberBehavior),
                new UIPropertyMetadata(false, OnFocusAtNewPropertyChanged));

        /// <summary>
        /// Only a change to true acts, and setting false never removes focus. The cast throws if
        /// the property is attached to a non-FrameworkElement.
        /// </summary>
        static void OnFocusAtNewPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var fe = (FrameworkElement)d;
            if ((bool)e.NewValue)
            {
                // An invisible element cannot take keyboard focus, so the grab is deferred until
                // it becomes visible.
                if (!fe.IsVisible)
                {
                    fe.IsVisibleChanged += OnIsVisibleChanged;
                    return;
                }

                // Focus sets logical focus, and Keyboard.Focus makes the element the keyboard
                // target as well.
                fe.Focus();
                Keyboard.Focus(fe);
            }
        }

        static void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var fe = (FrameworkElement)sender;
            if (fe.IsVisible)
            {
                // Detaching first means the deferred grab happens once, on the first time the
                // element becomes visible.
                fe.IsVisibleChanged -= OnIsVisibleChanged;
                fe.Focus();
                Keyboard.Focus(fe);
            }
        }

    }
}
