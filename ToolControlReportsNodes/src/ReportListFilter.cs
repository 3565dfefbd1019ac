/*
 * Builds the list of values a user can pick to filter one report column, keeps the values picked,
 * and turns them into report text, a SQL condition and its parameters. The candidate values come
 * from the database (groups, employees, maintenance types, status types, device locations), from
 * enums, or from a false/true pair, chosen by FilterColumn. RefreshSelectedItemsList must run
 * before the commands and views exist. The constructor runs it; an instance restored from
 * serialized data holds only SelectedItems, FilterText, FilterColumn and ShowPopUp until it is
 * called. Typing in FilterText re-filters the candidate view once a one-shot timer fires.
 */
using Common;
using Common.Timers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlReports.Nodes
{
    [DataContract]
    // ReSharper disable once UnusedMember.Global
    public class ReportListFilter : ReportFilterInfo, INotifyPropertyChanged
    {
        #region Instance Variables

        /// <summary>
        /// Created on the first FilterText change and disposed when it fires, so it is null
        /// whenever no refresh is pending.
        /// </summary>
        private OneShotTimer mFilterDelayTimer;
        private ObservableCollectionRange<ReportFilterItem> mItems;

        /// <summary>
        /// The filtered view of mItems
        /// </summary>
        private ICollectionView mListItems;

        /// <summary>
        /// Values the user has chosen. Contains and Remove compare by reference, because
        /// ReportFilterItem does not override Equals.
        /// </summary>
        private ObservableCollectionRange<ReportFilterItem> mSelectedItems;
        /// <summary>
        /// Sorted view over mSelectedItems, refreshed after each add or remove.
        /// </summary>
        private ICollectionView mListSelectedItems;
        private string mFilterText;
        private bool mShowPopUp;

        #endregion

        #region Properties

        /// <summary>
        /// Runs when the delay timer fires. It drops the timer so the next FilterText change
        /// creates a new one, then asks ListItems to re-apply ReportListBoxFilter. ListItems is
        /// read once into a local and skipped when null, as it is until RefreshSelectedItemsList
        /// has built it.
        /// </summary>
        private void OnFilterDelayTimerExpired()
        {
            mFilterDelayTimer.Dispose();
            mFilterDelayTimer = null;
            var listItems = ListItems;
            listItems?.RefreshOnUIThread();
        }

        /// <summary>
        /// Full candidate list; RefreshSelectedItemsList replaces it through the field, so this
        /// setter and its notification are not used there.
        /// </summary>
        public ObservableCollectionRange<ReportFilterItem> Items
        {
            get => mItems;
            set
            {
                if (value != mItems)
                {
                    mItems = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Default collection view over Items, filtered by ReportListBoxFilter and sorted by
        /// DisplayName.
        /// </summary>
        public ICollectionView ListItems
        {
            get => mListItems;
            set
            {
                if (value != mListItems)
                {
                    mListItems = value;
                    OnPropertyChanged();
                }
            }
        }

        [DataMember]
        public ObservableCollectionRange<ReportFilterItem> SelectedItems
        {
            get => mSelectedItems;
            set
            {
                if (value != mSelectedItems)
                {
                    mSelectedItems = value;
                    OnPropertyChanged();
                }
            }
        }

        public ICollectionView ListSelectedItems
        {
            get => mListSelectedItems;
            set
            {
                if (value != mListSelectedItems)
                {
                    mListSelectedItems = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Unlike the other setters, this one always notifies and always calls Start on the delay
        /// timer, even when the text is unchanged. So setting it to string.Empty after a pick also
        /// schedules a refresh that brings back the full list.
        /// </summary>
        [DataMember]
        public string FilterText
        {
            get => mFilterText;
            set
            {
                mFilterText = value;
                OnPropertyChanged();
                if (mFilterDelayTimer is not {})
                {
                    // Created lazily with OnFilterDelayTimerExpired as its callback; further
                    // changes before it fires reuse the same instance.
                    mFilterDelayTimer = new OneShotTimer(OnFilterDelayTimerExpired, 1000);
                }
                mFilterDelayTimer.Start();
            }
        }

        [DataMember]
        public ReportHeadersEnum FilterColumn { get; set; }

        /// <summary>
        /// Kept only as a serialized member; marking it obsolete as an error stops code from
        /// reading or writing it.
        /// </summary>
        [DataMember]
        [Obsolete("Maintain property for backwards compatibility of serialization", true)]
        public ReportHeadersEnum FilterStringColumn { get; set; }

        /// <summary>
        /// Serialized with the filter; every pick, removal and ClearFilter sets it to false.
        /// </summary>
        [DataMember]
        public bool ShowPopUp
        {
            get => mShowPopUp;
            set
            {
                if (value != mShowPopUp)
                {
                    mShowPopUp = value;
                    OnPropertyChanged();
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Loads the candidate values at once and starts with an empty selection, so request must
        /// carry a usable DbConnectionString.
        /// </summary>
        public ReportListFilter(ReportHeadersEnum filterColumn, WcfReportRequestData request)
        {
            FilterColumn = filterColumn;

            RefreshSelectedItemsList(request.DbConnectionString, true);
        }

        /// <summary>
        /// Should be used only while deserializing.
        /// </summary>
        // ReSharper disable once UnusedMember.Local
        private ReportListFilter()
        {
        }

        #endregion

        /// <summary>
        /// Called from every RefreshSelectedItemsList, so the command objects are replaced each
        /// time; both can always execute.
        /// </summary>
        private void SetupCommands()
        {
            ToggleItemCommand = new SimpleCommand { CanExecuteDelegate = x => ToggleItemCanExecute(), ExecuteDelegate = ToggleItemExecute };
            ToggleSelectedItemCommand = new SimpleCommand { CanExecuteDelegate = x => ToggleItemCanExecute(), ExecuteDelegate = ToggleSelectedItemExecute };
        }

        #region Filter Functions

        /// <summary>
        /// Builds the candidate values for FilterColumn. Database cases open a connection only for
        /// the read and dispose of it before projecting the rows. Each item's Id is the row id or
        /// enum value that GetSqlFilterString later compares against. A column with no case here is
        /// logged and yields an empty list.
        /// </summary>
        private IEnumerable<ReportFilterItem> GetFilterItems(DbConnectionStringBuilder dbConnectionString)
        {
            var filterItems = new List<ReportFilterItem>();

            switch (FilterColumn)
            {
                case ReportHeadersEnum.EmployeesDisplayName:
                {
                    List<WcfGroup> groups;
                    using (var connection = DalFactory.GetDbConnection(dbConnectionString))
                    {
                        connection.Open();
                        var groupGetter = new WcfGroupGetter(connection, null, null);
                        groups = groupGetter.GetAll();
                    }

                    // Deactivated groups are left out, so they cannot be chosen.
                    filterItems.AddRange(groups.Where(g => !g.Deactivated).Select(g => new ReportFilterItem(g.Id, g.DisplayName)));
                    break;
                }

                case ReportHeadersEnum.IssueBehaviorDisplay:
                {
                    // Enum-based cases take each item's text from the enum's TypeConverter in the
                    // current UI culture and use the numeric enum value as its Id.
                    var typeConverterIssueBehavior = TypeDescriptor.GetConverter(typeof(IssueBehavior));
                    filterItems = new List<ReportFilterItem>();
                    foreach (var value in Enum.GetValues(typeof(IssueBehavior)))
                    {
                        filterItems.Add(new ReportFilterItem((int)value, typeConverterIssueBehavior.ConvertToString(null, CultureInfo.CurrentUICulture, value)));
                    }

                    break;
                }

                case ReportHeadersEnum.ActionByDisplayName:
                case ReportHeadersEnum.EmployeeDisplayName:
                case ReportHeadersEnum.ChangedByDisplayName:
                case ReportHeadersEnum.ReturnedByDisplayName:
                case ReportHeadersEnum.IssuedToDisplayName:
                case ReportHeadersEnum.RecipientsDisplayName:
                case ReportHeadersEnum.IssuedBy:
                {
                    List<WcfEmployee> employees;
                    using (var connection = DalFactory.GetDbConnection(dbConnectionString))
                    {
                        connection.Open();
                        employees = new EmployeeDb(connection, false).GetListOfAll();
                    }
                    filterItems.AddRange(employees.Select(x => new ReportFilterItem(x.Id, x.DisplayName)));
                    break;
                }

                case ReportHeadersEnum.LogActionDisplay:
                {
                    var typeConverterLogActions = TypeDescriptor.GetConverter(typeof(LogActions));
                    foreach (var value in Enum.GetValues(typeof(LogActions)))
                    {
                        filterItems.Add(new ReportFilterItem((int)value, typeConverterLogActions.ConvertToString(null, CultureInfo.CurrentUICulture, value)));
                    }

                    break;
                }

                case ReportHeadersEnum.MaintenanceTypeDisplayName:
                {
                    List<WcfMaintenanceType> employees;
                    using (var connection = DalFactory.GetDbConnection(dbConnectionString))
                    {
                        connection.Open();
                        var maintenanceTypeGetter = new WcfMaintenanceTypeGetter(connection, null, null);
                        employees = maintenanceTypeGetter.GetAll();
                    }

                    filterItems.AddRange(employees.Select(x => new ReportFilterItem(x.Id, x.DisplayName)));
                    break;
                }

                case ReportHeadersEnum.WorkflowStepDisplayName:
                case ReportHeadersEnum.StatusTypeDisplayName:
                {
                    List<WcfStatusType> statusTypes;
                    using (var connection = DalFactory.GetDbConnection(dbConnectionString))
                    {
                        connection.Open();
                        var statusTypeGetter = new WcfStatusTypeGetter(connection, null, null);
                        statusTypes = statusTypeGetter.GetAll();
                    }

                    // Both columns share the status-type read. The status column offers only ids
                    // that are tool process statuses, while the workflow step column offers every
                    // status type.
                    if (FilterColumn == ReportHeadersEnum.StatusTypeDisplayName)
                    {
                        filterItems.AddRange(statusTypes.Where(st => ((ToolStatuses)st.Id).IsToolProcessStatus()).Select(x => new ReportFilterItem(x.Id, x.DisplayName)));
                    }
                    else
                    {
                        filterItems.AddRange(statusTypes.Select(x => new ReportFilterItem(x.Id, x.DisplayName)));
                    }

                    break;
                }

                // ReSharper disable once SwitchStatementMissingSomeCases
                case ReportHeadersEnum.ArchivedDisplayName:
                case ReportHeadersEnum.DeletedDisplayName:
                case ReportHeadersEnum.DeactivatedDisplayName:
                case ReportHeadersEnum.LockedDisplayName:
                {
                    // Boolean columns offer Id 0 for false and 1 for true.
                    // SetupAlternateFilterColumnHeader leaves these columns unchanged, so the ids
                    // are compared with the column's own value.
                    filterItems.Add(new ReportFilterItem { Id = 0, DisplayName = GUIStrings.False });
                    filterItems.Add(new ReportFilterItem { Id = 1, DisplayName = GUIStrings.True });
                    break;
                }

                case ReportHeadersEnum.StationlocationDisplayName:
                {
                    List<WcfLocation> locations;
                    using (var connection = DalFactory.GetDbConnection(dbConnectionString))
                    {
                        connection.Open();
                        var locationGetter = new WcfLocationGetter(connection, null, null);
                        // Only locations whose type is a device are offered, labelled by Name
                        // rather than DisplayName.
                        locations = locationGetter.GetAll().Where(x => x.LocationType.IsDevice()).ToList();
                    }
                    filterItems.AddRange(locations.Select(x => new ReportFilterItem(x.Id, x.Name)));
                    break;
                }

                default:
                {
                    Log.Write(string.Format("ReportListFilter got an unexpected column type: {0}", FilterColumn));
                    break;
                }
            }

            return filterItems;
        }

        /// <summary>
        /// Reads the candidates on the calling thread, then builds the collections and views in a
        /// delegate handed to BaseThreadHelper for the UI thread, since WPF collection views are
        /// tied to the dispatcher thread. With recreateSelectedItems false, the existing
        /// SelectedItems collection is kept and only its view is rebuilt; this is how a restored
        /// selection is shown again.
        /// </summary>
        public void RefreshSelectedItemsList(DbConnectionStringBuilder dbConnectionString, bool recreateSelectedItems = false)
        {
            SetupCommands();

            var items = GetFilterItems(dbConnectionString).ToList();

            BaseThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                // Assigned through the fields, so no PropertyChanged is raised for Items or
                // ListItems here.
                mItems = new ObservableCollectionRange<ReportFilterItem>(items);
                mListItems = CollectionViewSource.GetDefaultView(mItems);
                mListItems.Filter = ReportListBoxFilter;
                // ReSharper disable once PossibleNullReferenceException
                ListItems.SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
                if (recreateSelectedItems)
                {
                    SelectedItems = new ObservableCollectionRange<ReportFilterItem>();
                }

                ListSelectedItems = CollectionViewSource.GetDefaultView(mSelectedItems);
                // ReSharper disable once PossibleNullReferenceException
                ListSelectedItems.SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
            });
        }

        #endregion

        #region Commands
        private bool ToggleItemCanExecute()
        {
            return true;
        }

        /// <summary>
        /// Handles a pick from the drop-down and ignores anything that is not a ReportFilterItem.
        /// On a worker task it adds the item if it is not already selected, reports a change,
        /// clears the typed text and closes the popup. Because the work runs on a task, the command
        /// returns before SelectedItems changes.
        /// </summary>
        private void ToggleItemExecute(object o)
        {
            Log.Write("User Input");
            if (!(o is ReportFilterItem item))
            {
                return;
            }

            Task.Run(() =>
            {
                if (!SelectedItems.Contains(item))
                {
                    SelectedItems.Add(item);
                    // ReSharper disable once PossibleNullReferenceException
                    ListSelectedItems.RefreshOnUIThread();
                }

                // Reports true even when the item was already selected.
                OnIsChangedCallback?.Invoke(true);

                FilterText = string.Empty;
                ShowPopUp = false;
            });
        }

        /// <summary>
        /// Does the same as ToggleItemExecute, but synchronously on the caller's thread. When
        /// requested, the callback receives whether anything is selected.
        /// </summary>
        public void ToggleItem(ReportFilterItem item, bool invokeCallback)
        {
            if (!SelectedItems.Contains(item))
            {
                SelectedItems.Add(item);
                ListSelectedItems.RefreshOnUIThread();
            }

            if (invokeCallback)
            {
                OnIsChangedCallback?.Invoke(SelectedItems.Count > 0);
            }

            FilterText = string.Empty;
            ShowPopUp = false;
        }

        /// <summary>
        /// Removes a chosen value on a worker task. The callback receives false once the last item
        /// is removed, and FilterText is left as it is.
        /// </summary>
        private void ToggleSelectedItemExecute(object o)
        {
            Log.Write("User Input");
            if (!(o is ReportFilterItem item))
            {
                return;
            }

            Task.Run(() =>
            {
                if (SelectedItems.Contains(item))
                {
                    SelectedItems.Remove(item);
                    ListSelectedItems.RefreshOnUIThread();
                }

                OnIsChangedCallback?.Invoke(SelectedItems.Count > 0);
                ShowPopUp = false;
            });
        }

        #endregion

        #region Commands
        public ICommand ToggleItemCommand { get; set; }
        public ICommand ToggleSelectedItemCommand { get; set; }
        #endregion

        #region Events
        #endregion

        /// <summary>
        /// Filter options displayed will be filtered by this function and only those
        /// elements whose text contains the filter text (ignoring case) will get through
        /// and get shown as options in the autocomplete drop-down menu for adding filters.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        // ReSharper disable once SuggestBaseTypeForParameter
        private bool ReportListBoxFilter(object item)
        {
            // Example: with FilterText "smi", an item shown as "Smith" passes and "Jones" does
            // not; null or empty text lets every item through.
            if (string.IsNullOrEmpty(FilterText))
            {
                return true;
            }

            // ReSharper disable once PossibleNullReferenceException
            return item.ToString().Contains(FilterText, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gives the readable form in SelectedItems order. For example, column "Employee" with Ann
        /// and Bob selected gives "Employee = Ann, Bob". Null means there is no filter.
        /// </summary>
        public override string GetFilterByString(string columnDisplayName)
        {
            if (SelectedItems.Count == 0)
            {
                return null;
            }

            var filterString = string.Format("{0} = {1}", columnDisplayName, string.Join(", ", SelectedItems.Select(i => i.DisplayName)));

            return filterString;
        }

        /// <summary>
        /// Maps a display-name column to the column holding the id that ReportFilterItem.Id refers
        /// to. Columns without a mapping, such as the boolean ones, are returned as they are.
        /// </summary>
        private static ReportHeadersEnum SetupAlternateFilterColumnHeader(ReportHeadersEnum displayColumnName)
        {
            switch (displayColumnName)
            {
                case ReportHeadersEnum.ActionByDisplayName:
                    return ReportHeadersEnum.ActionById;

                case ReportHeadersEnum.EmployeeDisplayName:
                    return ReportHeadersEnum.EmployeeId;
                case ReportHeadersEnum.IssuedBy:
                    return ReportHeadersEnum.IssuedById;
                case ReportHeadersEnum.IssuedToDisplayName:
                    return ReportHeadersEnum.IssuedToId;

                case ReportHeadersEnum.ChangedByDisplayName:
                    return ReportHeadersEnum.ChangedById;

                case ReportHeadersEnum.ReturnedByDisplayName:
                    return ReportHeadersEnum.ReturnedById;

                case ReportHeadersEnum.RecipientsDisplayName:
                    return ReportHeadersEnum.RecipientId;

                case ReportHeadersEnum.StatusTypeDisplayName:
                    return ReportHeadersEnum.StatusType;

                case ReportHeadersEnum.LogActionDisplay:
                    return ReportHeadersEnum.LogAction;

                case ReportHeadersEnum.MaintenanceTypeDisplayName:
                    return ReportHeadersEnum.MaintenanceType;

                case ReportHeadersEnum.StationlocationDisplayName:
                    return ReportHeadersEnum.StationlocationId;

                // Special case for status since it can be just the status or the action.
                case ReportHeadersEnum.WorkflowStepDisplayName:
                    return ReportHeadersEnum.StatusType;

                default:
                    return displayColumnName;
            }
        }

        public override string GetSqlFilterString(string sqlColumnName, string sqlParamBaseName, Dictionary<ReportHeadersEnum, string> columnStringsDictionary)
        {
            if (SelectedItems.Count == 0)
            {
                return null;
            }

            // Group filtering matches employees who belong to any selected group through
            // Employees_Groups. The integer group ids are written into the text instead of being
            // passed as parameters.
            if (FilterColumn == ReportHeadersEnum.EmployeesDisplayName)
            {
                return $"(it.EmployeeID IN(SELECT DISTINCT EmployeeId FROM Employees_Groups WHERE GroupId IN ({string.Join(",", SelectedItems.Select(s => s.Id))})))";
            }

            var filterString = "(" + string.Join(" OR ", SelectedItems.Select((i, idx) => string.Format("{0} = @{1}{2}", columnStringsDictionary[SetupAlternateFilterColumnHeader(FilterColumn)], sqlParamBaseName, idx))) + ")";
            return filterString;
        }

        public override List<DbParameter> GetFilterParameters(string sqlParamBaseName)
        {
            if (SelectedItems.Count == 0)
            {
                return null;
            }

            // Each selected Id becomes an Int parameter named by base name and index. For example,
            // ids 4 and 9 with base "p" give @p0 = 4 and @p1 = 9.
            var parameters = SelectedItems.Select((i, idx) => DalFactory.GetDbParameter(string.Format("@{0}{1}", sqlParamBaseName, idx), SqlDbType.Int, i.Id)).ToList();

            return parameters;
        }

        #region PropertyChanged Handler

        /// <summary>
        /// The handler field is left out of binary serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Empties the text and the selection and closes the popup without invoking
        /// OnIsChangedCallback. Clearing FilterText also schedules a view refresh.
        /// </summary>
        public override void ClearFilter()
        {
            FilterText = string.Empty;
            SelectedItems.Clear();
            ShowPopUp = false;
        }
    }
}
