/*
 * Holds a tag color together with its brush and numeric value, so a color-choice button can bind
 * to them.
 */
using System.Windows.Media;
using Common;
using ToolControlDatabase.DisplayClasses;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools
{
    public class ZoomIdColorSelectButton : NotifyPropertyChangedBase
    {
        public Brush ColorBrush { get; private set; }
        public TagColors ZoomIdColor { get; private set; }
        public int ZoomIdNumber { get; private set; }
        public bool IsEdgeCode { get; }



        public ZoomIdColorSelectButton(TagColors zoomColor, bool isEdgeCode = false)
        {
            ZoomIdColor = zoomColor;
            ColorBrush = TagValueToColorConverter.GetColorBrush(zoomColor);
            ZoomIdNumber = (int) ZoomIdColor;
            IsEdgeCode = isEdgeCode;
        }

        /// <summary>
        /// Updates all three color values together and raises PropertyChanged with an empty name,
        /// which WPF bindings treat as every property having changed; IsEdgeCode keeps its
        /// constructed value.
        /// </summary>
        public void Change(TagColors zoomColor)
        {
            ZoomIdColor = zoomColor;
            ColorBrush = TagValueToColorConverter.GetColorBrush(zoomColor);
            ZoomIdNumber = (int)ZoomIdColor;
            OnPropertyChanged(string.Empty);
        }

    }
}
