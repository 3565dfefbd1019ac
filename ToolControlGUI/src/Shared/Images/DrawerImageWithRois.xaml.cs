/*
 * Code-behind for a user control that exposes an image and a sequence of regions as dependency
 * properties, so both can be set through data binding or styles.
 */
namespace ToolControlGUI.Shared.Images;

using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

public partial class DrawerImageWithRois : UserControl
{
    public DrawerImageWithRois()
    {
        InitializeComponent();
    }

    public ImageSource DrawerImageSource
    {
        // The wrappers only go through GetValue and SetValue, so values set by code and by binding
        // end up in the same property store.
        get => (ImageSource)this.GetValue(DrawerImageSourceProperty);
        set => this.SetValue(DrawerImageSourceProperty, value);
    }

    public IEnumerable RoiSource
    {
        get => (IEnumerable)this.GetValue(RoiSourceProperty);
        set => this.SetValue(RoiSourceProperty, value);
    }

    public static readonly DependencyProperty DrawerImageSourceProperty =
        DependencyProperty.Register(nameof(DrawerImageSource), typeof(ImageSource), typeof(DrawerImageWithRois));

    public static readonly DependencyProperty RoiSourceProperty = DependencyProperty.Register(
        nameof(RoiSource), typeof(IEnumerable), typeof(DrawerImageWithRois), new PropertyMetadata(null));
}
