/*
 * Binds the main header expander view to the display manager info it is given. It also keeps that
 * info's selected language.
 */
using System.Windows;
using System.Windows.Controls;
using ToolControlGUI.Reports;
using Common;
using ToolControlSystem.Interfaces;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlGUI.ServiceInterface;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.ToolCrib
{
    /// <summary>
    /// Interaction logic for MainHeaderExpanderView.xaml
    /// </summary>
    public partial class MainHeaderExpanderView : UserControl, IDeviceMainControl
    {
        public Languages DisplayLanguage { get; }
        public MainHeaderExpanderView(IDisplayManagerInfo info)
        {
            DisplayLanguage = info.SelectedLanguage;

            // DataContext is set before InitializeComponent, so the XAML bindings already have the
            // info object when the markup loads.
            DataContext = info;
            InitializeComponent();            
        }
    }
}
