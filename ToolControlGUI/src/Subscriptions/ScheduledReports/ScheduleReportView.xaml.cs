/*
 * Code-behind for the scheduled report view. It builds one checkbox per weekday in culture order,
 * each bound to WeekDays by DayOfWeek number. It restricts the time box to digits by filtering
 * typed text, blocking space and paste, and pushing the binding on Return.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace ToolControlGUI.Subscriptions.ScheduledReports
{
    public partial class ScheduleReportView : UserControl
    {
        public ScheduleReportView()
        {
            InitializeComponent();
            FillDaysOfWeek();
        }

        /// <summary>
        /// Return commits the text to the source immediately instead of waiting for the binding's
        /// own update trigger.
        /// </summary>
        private void ReportsOnTimeNumberBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                if (e.Key == Key.Return)
                {
                    var bindingExpression = BindingOperations.GetBindingExpression(textBox, TextBox.TextProperty);
                    bindingExpression?.UpdateSource();
                }
                else if (e.Key == Key.Space)
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// A composition is rejected whole if any of its characters is not a digit, so typing "1a"
        /// inserts nothing.
        /// </summary>
        private void ReportsOnTimeNumberBoxPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var text = e.Text;
            for (var i = 0; i < text.Length; i++)
            {
                if (!char.IsDigit(text[i]))
                {
                    e.Handled = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Pasting would get past the digit filter, which only sees typed text.
        /// </summary>
        private void TextBoxPreviewExecutedDisablePaste(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        private void FillDaysOfWeek()
        {
            // Prevents a second set of day columns if this method runs again.
            if (ReportsDaysOfWeekStackPanel.Children.Count > 0)
            {
                return;
            }

            var day = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            var days = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames;
            for (var i = 0; i < 7; i++)
            {
                var dayPanel = new StackPanel();
                dayPanel.Orientation = Orientation.Vertical;
                dayPanel.Margin = new Thickness(5d);
                var dayLabel = new TextBlock();
                // AbbreviatedDayNames starts at Sunday, so it is indexed by the DayOfWeek value
                // and not by the column position.
                dayLabel.Text = days[(int)day];
                dayLabel.FontWeight = FontWeights.Normal;
                dayLabel.HorizontalAlignment = HorizontalAlignment.Center;
                dayPanel.Children.Add(dayLabel);
                var daySelectedCheckBox = new CheckBox();
                daySelectedCheckBox.HorizontalAlignment = HorizontalAlignment.Center;
                // The binding index is also the DayOfWeek value. With Monday as the first day, the
                // columns bind WeekDays[1] through WeekDays[6] and then WeekDays[0].
                daySelectedCheckBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding($"WeekDays[{(int)day}]") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                dayPanel.Children.Add(daySelectedCheckBox);
                day++;
                // Wraps Saturday back to Sunday so that a week starting midweek still covers all
                // seven days.
                if (day > DayOfWeek.Saturday)
                {
                    day = DayOfWeek.Sunday;
                }
                ReportsDaysOfWeekStackPanel.Children.Add(dayPanel);
            }
        }

        private void OnUserControlLoaded(object sender, RoutedEventArgs e)
        {
            Keyboard.Focus(DescriptionTextBox);
        }
    }        
}
