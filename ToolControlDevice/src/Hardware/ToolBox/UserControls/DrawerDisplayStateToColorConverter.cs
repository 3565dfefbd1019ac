/*
 * WPF multi-value converter that maps a drawer's display state to a status brush, or, when the
 * converter parameter is true, to an employee badge brush. All seven brushes are looked up from
 * application resources when the converter is constructed, so Application.Current must already
 * hold those keys.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Controls;
using ToolControlGUI.WpfResources.Converters;
using ToolControlDatabase.DisplayClasses;

namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
    public class DrawerDisplayStateToColorConverter : IMultiValueConverter
    {
        private readonly Brush DrawerOpen = (Brush)Application.Current.FindResource("StdAlertBrush");
        private readonly Brush NeedsConfirm = (Brush)Application.Current.FindResource("StdNeedsVerifyBrush");
        private readonly Brush DrawerAlert = (Brush)Application.Current.FindResource("BlackyCaneBrush");
        private readonly Brush DrawerToolAlert = (Brush)Application.Current.FindResource("CandyCaneBrush");
        private readonly Brush IssuedTool = (Brush)Application.Current.FindResource("StdWarningBrush");     
        private readonly Brush IssuedToolMgdOut = (Brush)Application.Current.FindResource("StdMgdOutBrush");
        private readonly Brush AllGood  = (Brush)Application.Current.FindResource("StdForegroundBrush");
        /// <summary>
        /// Drawer states are ranked open or null, then bad drawer state, then pending verify or
        /// confirm, then needs verify or confirm tools, alerted tool, issued tools, issued tools
        /// managed out of box, and finally all good. The first match wins.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any bad binding in the values array returns UnsetValue, so WPF falls back to the
            // target property's default.
            if (ConverterUtils.ArrayHasBadBinding(values)) return DependencyProperty.UnsetValue;

            DrawerStateDisplay state = (DrawerStateDisplay)values[0];
            // The parameter is unboxed directly, so it must be a boxed bool; a null or string
            // parameter throws here.
            bool onEmployee = (bool)parameter;
            // A null state is treated as an open drawer.
            if (state?.IsOpen ?? true)
            {
                return DrawerOpen;
            }
            if (state.GeneratesBadDrawerStateStatus)
            {
                return DrawerAlert;
            }
            // These three early returns also skip the employee badge logic, so a badge never shows
            // for an open, bad or pending drawer.
            if (state.HasPendingVerifyOrConfirm)
            {
               return NeedsConfirm;
            }
            Brush result;
            if (state.HasNeedsVerifyOrConfirmTools)
            {
                result = NeedsConfirm;
            }
            else if (state.HasAlertedTool)
            {
                result = DrawerToolAlert;
            }
            else if (state.HasIssuedTools)
            {
                result = IssuedTool;
            }
            else if (state.HasIssuedToolsManagedOutOfBox)
            {
                result = IssuedToolMgdOut;
            }
            else
            {
                result = AllGood;
            }
            if (onEmployee)
            {
                
                // if not on an employee, no badge
                if (!state.EmployeeIsValid) return Brushes.Transparent;

                // No employee tool conditions, but drawer is "all good", no badge
                Brush empResult;
                if (state.EmployeeHasNeedsVerifyOrConfirmTools)
                {
                    empResult = NeedsConfirm;
                }
                else if (state.EmployeeHasAlertedTool)
                {
                    empResult = DrawerToolAlert;
                }
                else if (state.EmployeeHasIssuedTools)
                {
                    empResult = IssuedTool;
                }
                else if (state.EmployeeHasIssuedToolsManagedOutOfBox)
                {
                    empResult = IssuedToolMgdOut;
                }
                else
                {
                    empResult = AllGood;
                }

                // The badge is shown only when it differs from the drawer's own brush. For
                // example, if both have issued tools the result is Transparent, but if the drawer
                // is alerted while the employee only has issued tools, IssuedTool is returned.
                return (result == empResult) ? Brushes.Transparent : empResult;
            }

            return result;
        }

        // We do not use this function.
        public object[] ConvertBack(object value,
                                    System.Type[] targetTypes,
                                    object parameter,
                                    System.Globalization.CultureInfo culture)
        {
            // Conversion is one-way; any two-way binding that writes back will throw.
            throw new System.NotSupportedException();
        }
    }
}
