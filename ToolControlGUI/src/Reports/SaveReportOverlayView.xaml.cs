/*
 * Partial WPF UserControl class paired with its XAML markup; it adds no fields, handlers or state
 * beyond the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using ToolControlSystem.LocalizedText;
using ToolControlGUI.Shared;

namespace ToolControlGUI.Reports
{
    public partial class SaveReportOverlayView : UserControl
    {

        /// <summary>
        /// Code-behind only loads the markup.
        /// </summary>
        public SaveReportOverlayView()
        {
            // InitializeComponent is generated from the XAML and must run before any named element
            // of the markup is used.
            InitializeComponent();
        }
    }
}
