/*
 * WPF grid control that shows a collection view of tools and exposes its settings and commands as
 * dependency properties for a hosting view to bind. Holding a row down for one second, or
 * double-clicking it, runs ItemShowDetailsCommand with the view's current item. Both paths go
 * through ExecuteItemDetailsCommand, which also stops the shared long-press timer.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlReports;
using ToolControlSystem.LocalizedText;
using ToolControlGUI.Shared;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
	public partial class ToolGridDevice : UserControl
    {
        /// <summary>
        /// The current item of this view is the argument handed to the details command.
        /// </summary>
        public static readonly DependencyProperty ToolsViewProperty = 
            DependencyProperty.Register("ToolsView", typeof(ICollectionView), typeof(ToolGridDevice),
            new UIPropertyMetadata(null));
        public ICollectionView ToolsView
        {
            get { return ((ICollectionView)GetValue(ToolsViewProperty)); }
            set { SetValue(ToolsViewProperty, value); }
        }
        
		/// <summary>
		/// Binds two-way by default, so the grid's selection flows back to the bound source without
		/// Mode=TwoWay in the binding.
		/// </summary>
		public static DependencyProperty SelectedToolProperty = 
			DependencyProperty.Register("SelectedTool", typeof(object), typeof(ToolGridDevice),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		public object SelectedTool
		{
			get { return GetValue(SelectedToolProperty); }
			set { SetValue(SelectedToolProperty, value); }
		}

		/// <summary>
		/// The DataContext is set on the inner content rather than on the control, so the XAML
		/// inside binds to these properties while the control itself keeps the DataContext
		/// inherited from its host.
		/// </summary>
		public ToolGridDevice()
		{
			InitializeComponent();
            (this.Content as FrameworkElement).DataContext = this;
		}
        #region AutoRefreshable Controls...

        public static readonly DependencyProperty ItemShowDetailsCommandProperty =
            DependencyProperty.Register("ItemShowDetailsCommand", typeof(ICommand), typeof(ToolGridDevice),
            new UIPropertyMetadata(null));
        public ICommand ItemShowDetailsCommand
        {
            get { return (ICommand)GetValue(ItemShowDetailsCommandProperty); }
            set { SetValue(ItemShowDetailsCommandProperty, value); }
        }

        /// <summary>
        /// One timer is shared by all rows.
        /// </summary>
        private readonly DispatcherTimer mLongPressTimer = new DispatcherTimer();

        /// <summary>
        /// Stopping first restarts the one-second countdown, so an earlier press cannot fire; the
        /// handler is attached here and detached on release or when the timer fires.
        /// </summary>
        private void OnDataGridRowMouseDownPreview(object sender, MouseButtonEventArgs e)
        {
            mLongPressTimer.Stop();

            mLongPressTimer.Interval = TimeSpan.FromSeconds(1);
            mLongPressTimer.Tick += OnLongPressTimerElapsed;
            mLongPressTimer.Start();
        }

        /// <summary>
        /// Releasing before the second is up stops the timer and detaches the handler, cancelling
        /// the long press.
        /// </summary>
        private void OnDataGridMouseUpPreview(object sender, MouseButtonEventArgs e)
        {
            mLongPressTimer.Stop();
            mLongPressTimer.Tick -= OnLongPressTimerElapsed;
        }

        private void OnLongPressTimerElapsed(object sender, EventArgs e)
        {
            ExecuteItemDetailsCommand();
        }

        /// <summary>
        /// Stopping and detaching first lets one long press trigger the command only once;
        /// CanExecute is asked with null while Execute gets ToolsView.CurrentItem.
        /// </summary>
        private void ExecuteItemDetailsCommand()
        {
            mLongPressTimer.Stop();
            mLongPressTimer.Tick -= OnLongPressTimerElapsed;

            if (ItemShowDetailsCommand != null && ItemShowDetailsCommand.CanExecute(null))
            {
                ItemShowDetailsCommand.Execute(ToolsView.CurrentItem);
            }
        }

        /// <summary>
        /// A double-click takes the same path as a long press.
        /// </summary>
        private void OnDataGridRowMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ExecuteItemDetailsCommand();
        }

        #endregion

        #region Custom Button

        public static readonly DependencyProperty CustomButtonTextProperty = 
            DependencyProperty.Register("CustomButtonText", typeof(string), typeof(ToolGridDevice),
            new UIPropertyMetadata(null));
        public string CustomButtonText
        {
            get { return (string)GetValue(CustomButtonTextProperty); }
            set { SetValue(CustomButtonTextProperty, value); }
        }

        public static readonly DependencyProperty CustomButtonCommandProperty = 
            DependencyProperty.Register("CustomButtonCommand", typeof(ICommand), typeof(ToolGridDevice),
            new UIPropertyMetadata(null));
        public ICommand CustomButtonCommand
        {
            get { return (ICommand)GetValue(CustomButtonCommandProperty); }
            set { SetValue(CustomButtonCommandProperty, value); }
        }

        #endregion

        #region Status Info

        /// <summary>
        /// Defaults to true, so the status info is shown unless a binding turns it off.
        /// </summary>
        public static readonly DependencyProperty ShowStatusInfoProperty = 
            DependencyProperty.Register("ShowStatusInfo", typeof(bool), typeof(ToolGridDevice),
            new UIPropertyMetadata(true));
        public bool ShowStatusInfo
        {
            get { return (bool)GetValue(ShowStatusInfoProperty); }
            set { SetValue(ShowStatusInfoProperty, value); }
        }
        #endregion

        /// <summary>
        /// Defaults to null, like the other command properties.
        /// </summary>
        public static readonly DependencyProperty ConditionButtonCommandProperty =
    DependencyProperty.Register("ConditionButtonCommand", typeof(ICommand), typeof(ToolGridDevice),
    new UIPropertyMetadata(null));
        public ICommand ConditionButtonCommand
        {
            get { return (ICommand)GetValue(ConditionButtonCommandProperty); }
            set { SetValue(ConditionButtonCommandProperty, value); }
        }
    }
}
