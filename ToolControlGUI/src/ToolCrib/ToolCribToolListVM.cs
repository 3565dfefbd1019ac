/*
 * View model for the tool crib list. Individual ToolDisplay entries are merged into
 * SessionToolDisplay rows that share master tool, managed-out-of-box flag, primary grid data and
 * description. ToolsView is built over those rows, so filtering and selection work per row. When a
 * tool refreshes, ToolRequestedRefresh moves it into the matching row, creating or dropping rows
 * as needed, and then re-filters. Selection changes, tag scans and refreshes are passed on to the
 * SessionToolChangeVM. The left and right filter toggles and the text search decide which rows
 * stay visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem;
using Common;
using ToolControlDatabase.DisplayClasses;
using ToolControlSystem.Wcf;
using ToolControlGUI.Tools;
using System.Windows.Data;
using ToolControlSystem.Enums;
using System.Windows;
using System.Windows.Controls;
using ToolControlDatabase;
using ToolControlGUI.Tools.Filters;
using System.Data.Common;
using ToolControlGUI.Reports;
using ToolControlGUI.Employees;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.ToolCrib
{
    public class ToolCribToolListVM : DelayedCommitToolDisplayListVM, IToolCribToolListVM, IStatusFilterButtons, IToolListViewHiRes, IToolGridDevice
    {
        /// <summary>
        /// Kept so that rows created later in ToolRequestedRefresh use the same employee as the
        /// rows built in the constructor.
        /// </summary>
        private readonly WcfEmployee mResponsibleEmployee;

        private SessionToolDisplay mSelectedTool = null;

        public SessionToolChangeVM SessionToolChange { get; }

        /// <summary>
        /// Mirrors LeftFilterIsActive. While it is true, ToolsViewFilter hides rows that are
        /// unchanged and also rejected by the base filter.
        /// </summary>
        private bool mShowConditionsAndChangesFilter = true;

        public ToolCribToolListVM(IDisplayManagerInfo info, WcfEmployee employee, int deviceLocationId) : base(info, employee, deviceLocationId)
        {
            mResponsibleEmployee = employee;

            SupportsFilters = true;
            LeftFilterLabel = GUIStrings.ToolSummaryConditionsAndChangesHyperlink;
            RightFilterLabel = GUIStrings.ToolSummaryEmployeeHyperlink;

            LeftFilterToolTip = GUIStrings.FilterCheckBoxPreamble + 
                                "\n- " + GUIStrings.Issued + 
                                "\n- " + GUIStrings.Changed +
                                "\n- " + GUIStrings.Alerts + 
                                "\n- " + GUIStrings.ManagedToolsOut;

            RightFilterToolTip = GUIStrings.FilterCheckBoxPreamble +
                                "\n- " + GUIStrings.Changed + " (" + GUIStrings.DuringSession + ")" + 
                                "\n- " + GUIStrings.Issued + " (" + GUIStrings.CurrentEmployee + ")" + 
                                "\n- " + GUIStrings.ManagedToolsOut + " (" + GUIStrings.CurrentEmployee + ")";

                // SessionToolChange must exist before any row callback can fire, because
                // ToolRequestedRefresh always calls SessionToolChange.Refresh.
                SessionToolChange = new SessionToolChangeVM(info, employee);
            mFilterChangeCallback = SessionToolChange.UpdateFiltering;

            // Tools with equal grouping keys collapse into one row. For example, two tools of
            // master 5 with the same grid data and description form one row, and a third with
            // IsManagedOutOfBox set gets its own row. The add is synchronous, so the rows exist
            // before filtering starts.
            SessionTools.AddRange(Tools.GroupBy(t => GetGroupingInfo(t)).Select(gt => new SessionToolDisplay(gt.ToList(), employee, mInfo,  mToolDisplayCache, t => { ToolRequestedRefresh(t); })).ToList(), isAsync: false);

            // PartNumber is appended as a fallback header so that at least one header maps into
            // FilterDropDownChoices.
            var headers = ToolDisplayFormatting.GetColumnHeaderList(info.UserDefinedFieldCache.GetUserDefinedFieldCache(UserDefinedFieldTargets.Tool), mToolDisplayCache.DisplayFormattingParameters.Item1)
                .Concat(new List<string>() { GUIStrings.PartNumber });
            // Picks the first grid header that is also a filter choice. For headers [X,
            // Description, PartNumber], the indices are -1, 1, 0, so 1 is used. If nothing
            // matched, FirstOrDefault gives 0, which is PartNumber.
            var index = headers.Select(h => FilterDropDownChoices.IndexOf(h)).FirstOrDefault(idx => idx >= 0);
            SelectedFilterChoiceIndex = index;

            // The locked default employee starts without the current-user filter. The
            // ShowCurrentUser setter also keeps RightFilterIsActive in step.
            if (Employee.Id != EmployeeDefaults.EmployeeLocked.Id)
            {
                ShowCurrentUser = true;
            }
            else
            {
                ShowCurrentUser = false;
            }

            // Turns the left filter on. When it is already on, Refresh is called directly instead.
            if (LeftFilterIsActive == false)
            {
                LeftFilterIsActive = true;
            }
            else
            {
                Refresh();
            }

            // Return mode starts on when at least one listed tool is issued to this employee.
            SessionToolChange.ReturnMode = Tools.Any(t => t.IsIssuedForEmployee(Employee.Id));
        }

        /// <summary>
        /// The collections and the view are created on the UI thread. The view wraps SessionTools,
        /// not Tools, so filtering acts on grouped rows.
        /// </summary>
        protected override void ToolsViewInit()
        {
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                Tools = new ObservableCollectionRange<ToolDisplay>();
                SessionTools = new ObservableCollectionRange<SessionToolDisplay>();
                ToolsView = CollectionViewSource.GetDefaultView(SessionTools);
            });
        }

        /// <summary>
        /// SelectedFilterChoiceIndex is an index into this list. FilterTextSearch looks each entry
        /// up with IndexOf, so entries must stay distinct, and the constructor's fallback index 0
        /// means PartNumber.
        /// </summary>
        public override List<String> FilterDropDownChoices { get; } = new List<String>()
        {
            GUIStrings.PartNumber, GUIStrings.Description, GUIStrings.Employee,
            GUIStrings.WorkLocation, GUIStrings.WorkOrder, GUIStrings.Tag,
            GUIStrings.CustomerId, GUIStrings.SerialNumber
        };

        public ObservableCollectionRange<SessionToolDisplay> SessionTools { get; private set; }

        public SessionToolDisplay SelectedTool
        {
            get
            {
                return mSelectedTool;
            }

            set
            {
                // The background task reads mSelectedTool when it runs, not when it is queued. If
                // the selection changes again quickly, ChangeSelection sees the newer value.
                if (mSelectedTool != value)
                {
                    mSelectedTool = value;
                    OnPropertyChanged("SelectedTool");

                    ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => { SessionToolChange.ChangeSelection(mSelectedTool); });                    
                }
            }
        }

        /// <summary>
        /// This is the row identity. Value tuples compare component by component, which is what the
        /// != test in ToolRequestedRefresh relies on.
        /// </summary>
        private (int, bool, string,  string) GetGroupingInfo(AbstractToolDisplay toolDisplay)
        {
            return (toolDisplay.MasterTool.Id, toolDisplay.IsManagedOutOfBox, toolDisplay.PrimaryGridData, toolDisplay.ToolDescriptionString);
        }

        private void ToolRequestedRefresh(ToolDisplay tool, bool deferListRefresh = false)
        {
            // Compared to true because a null selection yields null rather than false.
            var selectedIsMat = SelectedTool?.Tools.Any(t => t.Id == tool.Id) == true;
            // Only rows of the tool's master tool can hold it, so only these rows are touched.
            var sessionTools = SessionTools.Where(st => st.MasterTool.Id == tool.ToolInfo.MasterToolID).ToList();

            if (tool.ToolInfo.Deactivated == true)
            {
                sessionTools.ForEach(st => st.RemoveToolId(tool.Id));
            }
            else
            {
                // Keeps the first row whose key matches the tool's current key. The tool is
                // removed from every other candidate row, including any later row with a matching
                // key. For example, if a tool's description changes, it leaves its old row and
                // either joins a row with the new key or gets a fresh row below.
                SessionToolDisplay simTool = null;
                (int, bool, string, string) groupingInfo = GetGroupingInfo(tool);
                foreach (var st in sessionTools)
                {
                    if (simTool != null || groupingInfo != GetGroupingInfo(st))
                    {
                        st.RemoveToolId(tool.Id);
                        continue;
                    }

                    simTool = st;
                }

                if (simTool == null)
                {
                    simTool = new SessionToolDisplay(tool, mResponsibleEmployee, mInfo, mToolDisplayCache, t => { ToolRequestedRefresh(t); });
                    SessionTools.Add(simTool);
                }
                else if (!simTool.Tools.Contains(tool))
                {
                    simTool.RemoveToolId(tool.Id);
                    simTool.AddTool(tool);
                }

                // If the tool was in the selected row, the selection follows it to its new row.
                if (selectedIsMat == true)
                {
                    SelectedTool = simTool;
                }

                if (tool.MasterTool.IssueBehavior == IssueBehavior.Kit)
                {
                    CheckChildrenForVerification(tool);
                }
            }

            // Runs for deactivated tools too, so SessionToolChange reflects the removal.
            SessionToolChange.Refresh(tool);

            // Rows emptied by RemoveToolId above are removed together in one ModifyCollection
            // call.
            var emptySessionTools = SessionTools.Where(st => st.Tools.Count == 0).ToList();
            if (emptySessionTools.Count > 0)
            {
                SessionTools.ModifyCollection(items => { emptySessionTools.ForEach(st => items.Remove(st)); }, false);
            }

            // Callers that add many tools can pass deferListRefresh to skip a Refresh for each
            // tool.
            if (!deferListRefresh)
            {
                Refresh();
            }
        }

        /// <summary>
        /// An exact tag match on an individual tool wins and selects that tool's row. Otherwise a
        /// case-insensitive match on the master tool tag lets SessionToolChange choose among the
        /// matching rows. Returns false when neither matches.
        /// </summary>
        public bool CheckForTagScan(string scannedTag)
        {
            var scannedTool = Tools.FirstOrDefault(t => String.Equals(t.ToolInfo.Tag, scannedTag));
            if (scannedTool != null)
            {
                SelectedTool = SessionTools.FirstOrDefault(st => st.Tools.Contains(scannedTool));
                SessionToolChange.ToolScanned(scannedTool);
                return true;
            }

            var scannedSTVs = SessionTools.Where(st => string.Equals(st.MasterTool.Tag, scannedTag, StringComparison.OrdinalIgnoreCase)).ToList();
            if (scannedSTVs.Count > 0)
            {
                SelectedTool = SessionToolChange.SessionToolScanned(scannedSTVs);
                return true;
            }

            return false;
        }

        protected override void LaunchDeviceStatus()
        {
            new CommitToolOverlayVM(mInfo, mInfo.CurrentEmployee, mDeviceToolId, statusEditOnly: true).Launch();
        }

        protected override void AddToolCallbacksWithRefresh(ToolDisplay tool, bool deferListRefresh)
        {
            AddToolCallbacks(tool);
            ToolRequestedRefresh(tool, deferListRefresh);
        }

        /// <summary>
        /// Turning the left filter off also hides the right toggle. The whole list is then
        /// refreshed.
        /// </summary>
        protected override void OnLeftFilterChanged()
        {
            mShowConditionsAndChangesFilter = LeftFilterIsActive;
            RightFilterIsVisible = LeftFilterIsActive;
            Refresh();
        }

        /// <summary>
        /// Only the view is refreshed, on the UI thread, without the full Refresh done for the left
        /// filter.
        /// </summary>
        protected override void OnRightFilterChanged()
        {
            ShowCurrentUser = RightFilterIsActive;
            BaseThreadHelper.RefreshOnUIThread(ToolsView, true);
        }

        public override bool ShowCurrentUser
        {
            get => base.ShowCurrentUser;
            // RightFilterIsActive is set from the base getter after the set, so the toggle shows
            // whatever value the base actually kept.
            set
            {
                base.ShowCurrentUser = value;
                RightFilterIsActive = base.ShowCurrentUser;
            }
        }

        /// <summary>
        /// With the left filter on, a row passes this stage if it is changed or if the base filter
        /// accepts it. Every row must still pass the text search.
        /// </summary>
        protected override bool ToolsViewFilter(object item)
        {
            var toolDisplay = item as SessionToolDisplay;

            if (mShowConditionsAndChangesFilter && !toolDisplay.IsChanged &&
                !base.ToolsViewFilter(item) )
            {
                return false;
            }
            
            return FilterTextSearch(toolDisplay);
        }

        protected override bool FilterTextSearch(IToolDisplay item)
        {
            return FilterTextSearch(item as SessionToolDisplay);
        }

        /// <summary>
        /// A blank filter accepts every row. Otherwise, strings for the chosen column are collected
        /// from the row and matched as case-insensitive substrings. For example, "drill" under
        /// Description matches "Drill Bit". Any choice without a branch throws.
        /// </summary>
        private bool FilterTextSearch(SessionToolDisplay sessionToolDisplay)
        {
            if (String.IsNullOrWhiteSpace(FilterText))
            {
                return true;
            }

            var options = new List<string>();

            if (SelectedFilterChoiceIndex == FilterDropDownChoices.IndexOf(GUIStrings.PartNumber))
            {
                options.Add(sessionToolDisplay.MasterTool.PartNumber);
            }
            else if (SelectedFilterChoiceIndex == FilterDropDownChoices.IndexOf(GUIStrings.Description))
            {
                options.Add(sessionToolDisplay.MasterTool.Description);
            }
            else if (SelectedFilterChoiceIndex == FilterDropDownChoices.IndexOf(GUIStrings.Employee))
            {
                // Employees are de-duplicated by Id, so one name is tested even when several tools
                // are issued to the same person.
                options.AddRange(sessionToolDisplay.Tools
                    .Where(t => t.IssuedTool != null)
                    .Select(t => t.IssuedTool.Employee)
                    .GroupBy(e => e.Id)
                    .Select(e => e.First().DisplayName)
                    .ToList());
            }
            else if (SelectedFilterChoiceIndex == FilterDropDownChoices.IndexOf(GUIStrings.WorkLocation))
            {
                // Both specific and generic issue locations are searched.
                options.AddRange(sessionToolDisplay.Tools
                    .Where(t => t.IssuedTool?.Location != null)
                    .Select(t => t.IssuedTool.Location)
                    .GroupBy(l => l.Id)
                    .Select(l => l.First().Name)
                    .ToList());

                options.AddRange(sessionToolDisplay.Tools
                    .Where(t => t.IssuedTool?.LocationGeneric != null)
                    .Select(t => t.IssuedTool.LocationGeneric)
                    .GroupBy(g => g.Id)
                    .Select(g => g.First().Name)
                    .ToList());
            }
            else if (SelectedFilterChoiceIndex == FilterDropDownChoices.IndexOf(GUIStrings.WorkOrder))
            {
                options.AddRange(sessionToolDisplay.Tools
                    .Where(t => !String.IsNullOrEmpty(t.IssuedTool?.WorkOrder))
                    .Select(t => t.IssuedTool.WorkOrder));
            }
            else if (SelectedFilterChoiceIndex == FilterDropDownChoices.IndexOf(GUIStrings.Tag))
            {
                // Tag search covers the master tool's tag and each tool's own tag.
                if (!String.IsNullOrEmpty(sessionToolDisplay.MasterTool.Tag))
                {
                    options.Add(sessionToolDisplay.MasterTool.Tag);
                }
                options.AddRange(sessionToolDisplay.Tools
                    .Where(t => !String.IsNullOrEmpty(t.ToolInfo.Tag))
                    .Select(t => t.ToolInfo.Tag));
            }
            else if (SelectedFilterChoiceIndex == FilterDropDownChoices.IndexOf(GUIStrings.CustomerId))
            {
                options.AddRange(sessionToolDisplay.Tools
                    .Where(t => !String.IsNullOrEmpty(t.ToolInfo.CustomerID))
                    .Select(t => t.ToolInfo.CustomerID));
            }
            else if (SelectedFilterChoiceIndex == FilterDropDownChoices.IndexOf(GUIStrings.SerialNumber))
            {
                options.AddRange(sessionToolDisplay.Tools
                    .Where(t => !String.IsNullOrEmpty(t.ToolInfo.SerialNumber))
                    .Select(t => t.ToolInfo.SerialNumber));
            }
            else
            {
                throw new NotImplementedException("Option " + FilterDropDownChoices[SelectedFilterChoiceIndex] + " is not valid ");
            }

            // Null entries are skipped. A row passes if any collected string contains FilterText.
            return options.Any(s => s != null && s.IndexOf(FilterText, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
