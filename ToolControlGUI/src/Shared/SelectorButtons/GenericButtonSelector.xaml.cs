/*
 * Code-behind for a paged button grid. It keeps the index of the first shown item in Offset and
 * raises PropertyChanged when that changes, so bindings can recompute the page. Back and Next move
 * Offset by one page, which is rows times columns read from the IGenericButtonSelector
 * DataContext. Up and Home both return to the first page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ToolControlGUI.Shared.SelectorButtons
{
    /// <summary>
    /// Generic button selection interaction logic
    /// </summary>
    public partial class GenericButtonSelector : INotifyPropertyChanged
    {
        #region Construction / destruction

        /// <summary>
        /// Constructor
        /// </summary>
        public GenericButtonSelector()
        {
            InitializeComponent();
        }

        #endregion

        #region Propoerties

        private int mOffset = 0;
        /// <summary>
        /// Offset of the start scella (typically to facilitate pagination)
        /// </summary>
        public int Offset
        {
            get { return mOffset; }
            set
            {
                // Negative values are clamped to zero. For example, at offset 4 on a 3 by 3 grid,
                // Back requests -5 and 0 is stored.
                if (mOffset != value)
                {
                    mOffset = Math.Max(0, value);
                    OnPropertyChanged();
                }
            }
        }

        #endregion

        #region Command handlers

        private void OnBackButtonClick(object sender, RoutedEventArgs e)
        {
            var Vm = DataContext as IGenericButtonSelector;
            // The DataContext must implement IGenericButtonSelector, or Vm is null and this line
            // throws. For example, offset 9 with 3 rows and 3 columns goes to 0.
            Offset -= Vm.NumButtonRows * Vm.NumButtonCols;
        }

        private void OnNextButtonClick(object sender, RoutedEventArgs e)
        {
            var Vm = DataContext as IGenericButtonSelector;
            // Offset is not capped against the item count here. With 20 items on a 3 by 3 grid,
            // Next moves from 18 to 27.
            Offset += Vm.NumButtonRows * Vm.NumButtonCols;
        }

        private void OnUpButtonClick(object sender, RoutedEventArgs e)
        {
            Offset = 0;
        }

        private void OnHomeButtonClick(object sender, RoutedEventArgs e)
        {
            Offset = 0;
        }

        #endregion

        #region Notification implmentation

        /// <summary>
        /// Call to notifiy that value changed
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Event to make properties updateable
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
