/*
 * Code-behind for a plus/minus control. It exposes increase and decrease commands, a label text, a
 * displayed value and an image as dependency properties so a parent can bind them in XAML. Beyond
 * loading its layout, it holds no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace ToolControlDevice.OverlayControls
{
    /// <summary>
    /// Description for PlusMinusControl.
    /// </summary>
    public partial class PlusMinusControl : UserControl
    {
        #region Dependency properties

        /// <summary>
        /// Registered without metadata, so the commands default to null and changes trigger no
        /// callback.
        /// </summary>
        public static readonly DependencyProperty IncreaseCommandProperty =
            DependencyProperty.Register("IncreaseCommand", typeof(ICommand), typeof(PlusMinusControl));

        public ICommand IncreaseCommand
        {
            get => (ICommand)GetValue(IncreaseCommandProperty);
            set => SetValue(IncreaseCommandProperty, value);
        }

        public static readonly DependencyProperty DecreaseCommandProperty =
            DependencyProperty.Register("DecreaseCommand", typeof(ICommand), typeof(PlusMinusControl));

        public ICommand DecreaseCommand
        {
            get => (ICommand)GetValue(DecreaseCommandProperty);
            set => SetValue(DecreaseCommandProperty, value);
        }

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(PlusMinusControl));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(PlusMinusControl));

        /// <summary>
        /// Typed object so any value can be bound and shown; no coercion or validation is
        /// registered.
        /// </summary>
        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(PlusMinusControl));

        /// <summary>
        /// The wrapper is typed object, but the property is registered as ImageSource. The
        /// registered type still governs what SetValue accepts, so assigning a non-ImageSource
        /// value throws.
        /// </summary>
        public object ImageSource
        {
            get => GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }
        #endregion

        public PlusMinusControl()
        {
            InitializeComponent();
        }
    }
}
