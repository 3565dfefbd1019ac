using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using ToolControlSystem;
using ToolControlSystem.Enums;
using Common;

namespace ToolControlGUI.Shared
{
	/// <summary>
	/// Base for view models whose grid columns carry text filters; derived classes apply
	/// FilterPredicate or RowFilter to their own collection in OnFilterRefresh.
	/// </summary>
	public abstract class AbstractFilteredDataGridColumns : NotifyPropertyChangedBase
	{
		#region Members
		public List<string> ExpandedColumns { get; } = new List<string>();
		private readonly DataGridColumnFilterHelper mFilterHelper;
		private bool mColumnFilterActive;
		#endregion

		#region Properties

		/// <summary>
		/// The predicate to use for the Filter.  Meant to be part of RefreshFilter abstract implementations.
		/// </summary>
		protected Predicate<object> FilterPredicate => mFilterHelper.ApplyFilterDelegate;

		protected String RowFilter => mFilterHelper.GetRowFilterString();

		public bool ColumnFilterActive
		{
			get { return mColumnFilterActive; }
			set
			{
				mColumnFilterActive = value;
				OnPropertyChanged(nameof(ColumnFilterActive));
			}
		}

		#endregion

		#region Filter Events
		// We can't know what's in the List<Object> in IEnumerable
		// so we need to break these out into abstract items
		protected abstract void OnFilterRefresh();

		private void UpdateIsFiltered()
		{
			ColumnFilterActive = mFilterHelper.IsFiltered;
		}


		#endregion

		#region Commands/Command Delegates

		public ICommand FilterTextChangeCommand { get; }
		public ICommand ClearAllColumnFiltersCommand { get; }
		public ICommand HeaderExpandedCommand { get; }
		public ICommand HeaderCollapsedCommand { get; }
		public ICommand UpdateClearActionCommand { get; }


		protected IDisplayManagerInfo mInfo;

		#endregion

		protected AbstractFilteredDataGridColumns(IDisplayManagerInfo info)
		{
			mInfo = info;

			mFilterHelper = new DataGridColumnFilterHelper();

			// Update vm on filter event (local filter)
			mFilterHelper.RefreshFilterEvent += OnFilterRefresh;

			// update view on refresh filter events, including the local refresh filter.
			mFilterHelper.RefreshFilterEvent += UpdateIsFiltered;


			FilterTextChangeCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.FilteredDataGridColumn_FilterCommandChanged, HandlerType.DisplayOverlay_Background)
			{
				CanExecuteDelegate = (object x) => { return true; },
				ExecuteDelegate = (object x) => FilterTextChangeCommandExecute((object[])x),
			};

			HeaderExpandedCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.FilteredDataGridColumn_HeaderExpandedCommand, HandlerType.DisplayOverlay_Background)
			{
				CanExecuteDelegate = (object x) => { return true; },
				ExecuteDelegate = (object x) => HeaderExpandedCommandExecute(x),
			};

			HeaderCollapsedCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.FilteredDataGridColumn_HeaderCollapsedCommand, HandlerType.DisplayOverlay_Background)
			{
				CanExecuteDelegate = (object x) => { return true; },
				ExecuteDelegate = (object x) => HeaderCollapsedCommandExecute(x),
			};

			ClearAllColumnFiltersCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.FilteredDataGridColumn_ClearAllFiltersCommand, HandlerType.DisplayOverlay_Background)
			{
				CanExecuteDelegate = (object x) => { return ColumnFilterActive; },
				ExecuteDelegate = (object x) => ClearDataGridColumnFilters()
			};

			UpdateClearActionCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.FilteredDataGridColumn_UpdateClearActionCommand, HandlerType.DisplayOverlay_Background)
			{
				CanExecuteDelegate = (object x) => { return true; },
				ExecuteDelegate = (object x) => UpdateClearActionCommandExecute((object[])x),
			};

		}

		/// <summary>
		/// Unsubscribes both handlers so the helper no longer holds a reference to this view model.
		/// </summary>
		public virtual void Dispose()
		{
			if (mFilterHelper != null)
			{
				mFilterHelper.RefreshFilterEvent -= this.UpdateIsFiltered;
				mFilterHelper.RefreshFilterEvent -= this.OnFilterRefresh;
				mFilterHelper.Dispose();
			}
		}

		#region Actions
		/// <summary>
		/// Handles the command to apply a new filter
		/// </summary>
		/// <param name="parameters">The parameters supplied with the command.
		/// Index 0=FilterText is the text to apply to the filter
		/// Index 1=ColumnName is used to identify the column to apply the filter to
		/// Index 2=RefreshCallback is the Action passed on to the filter helper.
		/// </param>
		private void FilterTextChangeCommandExecute(object[] parameters)
		{
			string filterText = (string)parameters[0];
			string columnName = (string)parameters[1];
			Action refreshCallback = (Action)parameters[2];
			mFilterHelper.FilterTextUpdated(filterText, columnName, refreshCallback);
		}

		private void HeaderExpandedCommandExecute(object x)
		{
			String columnName = x as string;
			// Keeps each column name at most once in ExpandedColumns.
			if (!ExpandedColumns.Contains(columnName))
				ExpandedColumns.Add(columnName);
		}

		private void HeaderCollapsedCommandExecute(object x)
		{
			String columnName = x as string;
			ExpandedColumns.RemoveAll(c => c == columnName);
		}
		protected void ClearDataGridColumnFilters()
		{
			// Set false before clearing so the clear-all command disables at once; the helper's
			// refresh event may then set it from IsFiltered.
			ColumnFilterActive = false;
			mFilterHelper.ClearAllFilters();
		}


		/// <summary>
		/// Sets a refresh action to revert back to the default filter state.
		/// </summary>
		/// <param name="parameters"></param>
		public void UpdateClearActionCommandExecute(object[] parameters)
		{
			String columnName = parameters[0] as String;
			Action deactivateColumnToDefault = parameters[1] as Action;
			mFilterHelper.UpdateClearAction(columnName, deactivateColumnToDefault);
		}
		#endregion


		public Dictionary<string, MultiTermFilter> ColumnFilters => mFilterHelper.ColumnFilters;

		protected IEnumerable<string> FilterDisplaysGetter()
		{
			// Produces "Column: text" entries only for columns whose filter text is not blank.
			return ColumnFilters.Where(cf => !String.IsNullOrWhiteSpace(cf.Value.FilterText)).Select(cf => cf.Key + ": " + cf.Value.FilterText);
		}

		protected void ClearInactiveFilterColumns(List<string> activeColumnNames)
		{
			// The keys are copied to a list first because removing from the dictionary while
			// enumerating it would throw.
			ColumnFilters.Select(cf => cf.Key).Except(activeColumnNames).ToList().ForEach(f => ColumnFilters.Remove(f));
			ExpandedColumns.Except(activeColumnNames).ToList().ForEach(f => ExpandedColumns.Remove(f));
			// Recomputed since dropping columns may remove the last active filter.
			UpdateIsFiltered();
		}

		protected bool DataGridColumnFilterIsActive()
		{
			return mFilterHelper.IsFiltered;
		}
	}

}
