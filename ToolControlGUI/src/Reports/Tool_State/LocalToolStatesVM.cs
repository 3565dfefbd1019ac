/*
 * Backs the local tool-state report view and fills a ReportDataGridVM for one location. When no
 * custom report is selected, UpdateReportData uses a built-in column tree shaped by the location
 * type. Otherwise it deserializes the selected custom tree and strips the drawer columns for
 * locations without drawers. In both cases it adds or removes the BooleanDeleted column to match
 * ShowDeactivated, then runs the report and hands the rows to the grid. A lock serializes updates,
 * because they come from the custom-report selector callback and from background tasks started by
 * the ShowDeactivated setter. PrintTagsCommand turns the grid's tool-number column into a tag
 * print job.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ToolControlDatabase;
using ToolControlReports;
using ToolControlReports.Nodes;
using ToolControlGUI.Reports.DataGridControl;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Reports.Tool_State
{
	public class LocalToolStatesVM : NotifyPropertyChangedBase, IDisposable
	{
		/// <summary>
		/// Holds the type used in the last update. It starts as Undefined, so the first update for
		/// a real type clears the grid before loading rows.
		/// </summary>
		private LocationTypes mCurrentLocationType = LocationTypes.Undefined;
		private object mUpdateReportDataLock = new object();
		private AbstractReport mReport = null;

		private readonly IDisplayManagerInfo mInfo;

		private string mFilteredBy;
		private bool mShowDeactivated;

		public ReportDataGridVM DataGridData { get; }

		public LocalToolStatesVM(IDisplayManagerInfo info)
		{
			mInfo = info;

			DataGridData = new ReportDataGridVM(info);
			// The command can run only when a barcode label printer is configured.
			PrintTagsCommand = new Shared.AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.BtnClick_PrintTagsLocalToolState, HandlerType.DisplayOverlay_Background)
			{
				CanExecuteDelegate = (nullObj) =>
				{
					return Printer.BarcodeLabelMaker.IsPrintSupported(mInfo.Printers, out string pName);
				},
				ExecuteDelegate = (nullObj) => { PrintTagsCommandExecute(); },
			};

			// When the custom-report selection changes, the current location is reloaded with
			// showDeletedSelectionIfInSelectedReport set to true. A report that includes the
			// deleted column then switches ShowDeactivated on instead of losing that column.
			CustomReportsSelectorManager = new CustomReportsSelectorManager(info, ReportTypes.ToolInventory, () => { UpdateReportData(CurrentLocationId, mCurrentLocationType, true); }, true);
		}

		public void Dispose()
		{
			CustomReportsSelectorManager?.Dispose();
			CustomReportsSelectorManager = null;
		}

		public CustomReportsSelectorManager CustomReportsSelectorManager { get; private set; }

		private ReportTreeNode ConstructBespokeReport(LocationTypes locationType)
		{
			// A null result means the location type cannot hold tools, and UpdateReportData then
			// clears the grid.
			if (!locationType.IsValidToolHome())
			{
				return null;
			}
			var root = new ReportTreeNode();
			root.Children.Add(new ReportTreeNode(root, ReportHeadersEnum.ToolID));
			if (locationType.IncludeToolStorageLocationNameInBespokeReport())
			{
				var storageLocation = new ReportTreeNode(root, ReportHeadersEnum.ToolStorageLocation, true, 1f, null, true);
				storageLocation.Children.Add(new ReportTreeNode(storageLocation, ReportHeadersEnum.ParentToolStorageLocation, true, 1f, null, true));
				root.Children.Add(storageLocation);
			}
			var conditions = new ReportTreeNode(root, ReportHeadersEnum.Condition, true, 1f, null, true);
			if (locationType.HasDrawers())
			{
				conditions.Children.Add(new ReportTreeNode(conditions, ReportHeadersEnum.DrawerViewAndNumber, true, 1f, null, true));
			}
			conditions.Children.Add(new ReportTreeNode(conditions, ReportHeadersEnum.ToolDescription, true, 1f, null, true));
			conditions.Children.Add(new ReportTreeNode(conditions, ReportHeadersEnum.ProductCategory, true, 1f, null, true));
			conditions.Children.Add(new ReportTreeNode(conditions, ReportHeadersEnum.ToolNumber, true, 1f, null, true));
			root.Children.Add(conditions);
			return root;
		}

		public void ClearReportData()
		{
			// -1 marks that no location is loaded.
			CurrentLocationId = -1;
			DataGridData.ClearData();
		}
		public int CurrentLocationId { get; private set; }

		/// <summary>
		/// Returns false, after clearing the grid, when no column tree could be built: either the
		/// type is not a tool home or the custom data failed to deserialize.
		/// </summary>
		public bool UpdateReportData(int locationId, LocationTypes locationType, bool showDeletedSelectionIfInSelectedReport = false)
		{
			lock (mUpdateReportDataLock)
			{
				ReportTreeNode rootNode;
				// The request carries the current thread culture name and the local time zone id,
				// and it is shared by the report factory and the data fetch.
				WcfReportRequestData request = new WcfReportRequestData(ReportTypes.ToolInventory, mInfo.DbConnectionString, System.Threading.Thread.CurrentThread.CurrentCulture.Name, TimeZoneInfo.Local.Id, locationId, null, 0, true);

				CurrentLocationId = locationId;
				Func<AbstractReport> createReport = null;

				if (CustomReportsSelectorManager?.Selector?.SelectedCustom == null)
				{
					rootNode = ConstructBespokeReport(locationType);
					FilteredBy = null;
					if (rootNode != null)
					{
						createReport = () => new ToolControlReports.Reports.ToolInventoryReport(request, rootNode);
					}
				}
				else
				{
					rootNode = AbstractReport.DataContractDeserializeReportNodes(CustomReportsSelectorManager.Selector.SelectedCustom.Data);
					if (rootNode != null)
					{
						var removedFilterStrings = new List<string>();

						// Removes every child with the given header at all depths, recursing into
						// a copy of each child list. Any removed node that had a filter selected
						// has its filter text kept with an "(Ignored by device type)" suffix, so
						// FilteredBy still shows it.
						void removeColumnHeader(ReportTreeNode node, ReportHeadersEnum headerTypeToRemove)
						{
							var childrenToRemove = node.Children.Where(chld => chld.ColumnHeader == headerTypeToRemove).ToList();
							removedFilterStrings.AddRange(childrenToRemove.Where(chld => chld.FilterSelected).Select(chld => chld.FilteredByString + " (Ignored by device type)"));
							childrenToRemove.ForEach(chld => node.Children.Remove(chld));
							node.Children.ToList().ForEach(chld => removeColumnHeader(chld, headerTypeToRemove));
						}

						// DO NOT INCLUDE Drawers/DrawerView (DrawerViewAndNumber) if location type does not have drawers
						if (!locationType.HasDrawers())
						{
							removeColumnHeader(rootNode, ReportHeadersEnum.DrawerViewAndNumber);
						}

						FilteredBy = rootNode.FilteredByFormattedGetter(removedFilterStrings, true);
						createReport = () => ReportFactory.CreateReport(request, rootNode);
					}
				}

				if (rootNode != null)
				{
					var deletedNode = rootNode.Children.FirstOrDefault(c => c.ColumnHeader == ReportHeadersEnum.BooleanDeleted);
					// A null node yields null, which is not equal to false, so only an existing
					// but unselected deleted column is removed here.
					if (deletedNode?.ColumnSelected == false)
					{
						rootNode.Children.Remove(deletedNode);
						deletedNode = null;
					}

					if (ShowDeactivated)
					{
						if (deletedNode == null)
						{
							rootNode.Children.Insert(0, new ReportTreeNode(rootNode, ReportHeadersEnum.BooleanDeleted, true, 1f, null, true));
						}
					}
					else if (deletedNode != null)
					{
						// UpdateShowDeactivated changes the flag without the setter's background
						// reload, so no second update starts while this one holds the lock.
						if (showDeletedSelectionIfInSelectedReport) { UpdateShowDeactivated(true); }
						else { rootNode.Children.Remove(deletedNode); }
					}

					if (!ShowDeactivated)
					{
						// FirstOrDefault only handled the first BooleanDeleted child, so any
						// further one still switches ShowDeactivated on.
						if (rootNode.Children.Any(c => c.ColumnHeader == ReportHeadersEnum.BooleanDeleted))//Check for 'Deleted' selection
						{
							UpdateShowDeactivated(true);
						}
					}


					DataGridData.InsertConditionColumns(rootNode);
					mReport = createReport?.Invoke();
					var data = ReportFactory.GetReportData(request, mReport);

					// The grid is cleared only when the location type changed since the last
					// update. A reload for the same type passes straight to HandleReportData.
					if (mCurrentLocationType != locationType)
					{
						DataGridData.ClearData();
					}
					DataGridData.HandleReportData(data, mReport, 3);
				}
				else
				{
					DataGridData.ClearData();
				}
				OnPropertyChanged("DataGridData");

				mCurrentLocationType = locationType;

				return (rootNode != null);
			}
		}

		public string FilteredBy
		{
			get { return mFilteredBy; }
			set
			{
				if (mFilteredBy != value)
				{
					// Whitespace-only text is stored as null.
					if (string.IsNullOrWhiteSpace(value)) { mFilteredBy = null; }
					else { mFilteredBy = value; }
					OnPropertyChanged("FilteredBy");
				}
			}
		}

		public bool ShowDeactivated
		{
			get { return mShowDeactivated; }
			set
			{
				if (mShowDeactivated != value)
				{
					// The setter reloads the report on a background task with
					// showDeletedSelectionIfInSelectedReport set to false. Unchecking the box
					// therefore drops the deleted column even from a custom report that selects
					// it.
					UpdateShowDeactivated(value);

					ThreadHelper.BackgroundTaskWithDisplayHandler(
						ConditionLocations.CheckBox_ShowDeactivatedLocalToolState,
						mInfo,
						() => UpdateReportData(CurrentLocationId, mCurrentLocationType, false));
				}
			}
		}

		private void UpdateShowDeactivated(bool value)
		{
			mShowDeactivated = value;
			OnPropertyChanged("ShowDeactivated");
		}

		public ICommand PrintTagsCommand { get; }

		private void PrintTagsCommandExecute()
		{
			var toolIdStrings = DataGridData.GetColumnData(ReportHeadersEnum.ToolNumber);
			// Each cell in the tool-number column must parse as an int, otherwise int.Parse throws
			// and the tags are not printed.
			var toolIds = toolIdStrings.Select(id => int.Parse(id)).ToList();

			var vm = new Tools.MassToolPrintTagsVM(toolIds, mInfo, -1);
			vm.Launch();
			vm.Execute();
		}
	}
}
