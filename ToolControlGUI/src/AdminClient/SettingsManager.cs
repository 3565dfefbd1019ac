/*
 * Builds the admin settings tree from the current employee's permissions and runs a step-by-step
 * search over it. The constructor fills TreeView through BuildSettings, wraps it in a default
 * collection view on the UI thread, and wires the search command to ExecuteSearch. Each search
 * call resumes a breadth-first enumerator kept in mSearchEnumerator, selects the next node whose
 * display name matches the multi-filter, and returns. Changing the filter text, or reaching the
 * end, discards that enumerator, so the next search starts again from the first root. Selecting a
 * node swaps the details area to that node's view model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Input;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlGUI.Employees.Tokens;
using ToolControlGUI.HardwareInterfaces.RFIDeas;
using ToolControlGUI.Locations.Profiles;
using ToolControlGUI.Parameters;
using ToolControlGUI.Shared;
using ToolControlGUI.TrackingBags;
using ToolControlGUI.UserDefinedFields;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.Wcf;
using ToolControlOperations.EventLog;
using LocalizedText = ToolControlSystem.LocalizedText;
using ToolControlGUI.Printer;

namespace ToolControlGUI.AdminClient
{
    public class SettingsManager : AbstractAdminDisplayManager
    {
        private readonly IAdminInfo mAdminInfo;
        /// <summary>
        /// Stays -1; it only appears in the search log entry.
        /// </summary>
        private readonly int mSearchIdTarget = -1;

        #region Constructors

        /// <summary>
        /// The config has no details control and turns off deactivate and add-new; the details area
        /// is set later from the selected node in OnSelectedScreenObjectChanged.
        /// </summary>
        public SettingsManager(IAdminInfo info): base(info, new AdminDisplayManagerConfig
        {DetailsControl = null, SupportsDeactivate = false, SupportsAddNew = false},
            ConditionLocations.ExecutingSettingsHome, ConditionLocations.ExecutingSimpleFilterSettings,
            ConditionLocations.ExecutingComplexFilterSettings, ConditionLocations.ExecutingFilterTextChangedSettings,
            ConditionLocations.ExecutingLoadEachFilterSettings, ConditionLocations.ExecutingLoadSelectableObjectsSettings, true)
        {
            mAdminInfo = info;
            TreeView = new List<SettingsTreeNode>();
            // BuildSettings must run before the view is created below, because List<T> raises no
            // change notifications, so nodes added afterwards would not reach the bound view.
            BuildSettings();

            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(delegate {ScreenObjectCollectionView = CollectionViewSource.GetDefaultView(TreeView); });

            // CanExecute is false while there is no multi-filter or it is inactive, so a search
            // needs an active filter.
            SearchExecuteCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ExecutingSearchSettings, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = (x)=>mMultiFilter?.IsActive??false,
                ExecuteDelegate = (x)=> ExecuteSearch()
            };
        }

        #endregion Constructors

        public List<SettingsTreeNode> TreeView { get; }

        #region DisplayManager Overrides

        public override void Dispose()
        {
            // Disposing the iterator ends a paused breadth-first traversal before the base class
            // is torn down.
            mSearchEnumerator?.Dispose();
            mSearchEnumerator = null;

            base.Dispose();
        }

        protected override void FilterChanged()
        {
            // always return all objects: the filter is for highlighting only
            IsFiltered = false;
        }

        public override void ClearFilters()
        {
            throw new NotImplementedException();
        }

        protected override void FilterTextChanged(string newText)
        {
            
            // filter text change implies a new search, so reset enumerator.
            mSearchEnumerator?.Dispose();
            mSearchEnumerator = null;
        }

        public override void ExecuteHotLink(ToolControlSystem.DisplayClasses.HotLinkNavigationInfo hotLink)
        {
        }

        #endregion DisplayManager Overrides

        #region Commands

        /// <summary>
        /// Command to complete a search on the filter text.
        /// </summary>
        public ICommand SearchExecuteCommand { get; }

        #endregion Commands

        #region Search helpers

        /// <summary>
        /// Holds a paused search between command calls; null means the next search starts from the
        /// first root node.
        /// </summary>
        IEnumerator<SettingsTreeNode> mSearchEnumerator;
        /// <summary>
        /// Reset only when a new enumerator is created, so it records whether any match was shown
        /// during the current pass.
        /// </summary>
        bool mSearchFoundAMatch;
        /// <summary>
        /// Yields nodes level by level: all roots (About, Network Setup, System Configuration,
        /// Diagnostics, Local Settings) come before any child, then all second-level nodes, and so
        /// on. As an iterator it runs lazily, and a node's Children are read only after that node
        /// has been yielded and the caller asks for the next one.
        /// </summary>
        private IEnumerable<SettingsTreeNode> TraverseBreadthFirst()
        {
            Queue<SettingsTreeNode> queue = new Queue<SettingsTreeNode>();
            foreach (SettingsTreeNode node in TreeView)
            {
                queue.Enqueue(node);
            }

            while (queue.Count > 0)
            {
                SettingsTreeNode current = queue.Dequeue();
                yield return current;
                foreach (SettingsTreeNode child in current.Children)
                {
                    queue.Enqueue(child);
                }
            }
        }

        /// <summary>
        /// Enumerate all of the SettingsTreeNodes to find the first match. 
        /// <br/><br/>
        /// The same enumerator will be used continuously as long as the filter text is unchanged or the enumeration has not completed.
        /// </summary>
        private void ExecuteSearch()
        {
            Common.Log.Write($"User input: filterIndex {mSelectedFilterChoiceIndex} filterText {FilterText} searchIdTarget {mSearchIdTarget}");

            // A new pass clears the found flag, so the end-of-pass message reflects only this
            // pass.
            if(mSearchEnumerator == null)
            {
                mSearchEnumerator = TraverseBreadthFirst().GetEnumerator();
                mSearchFoundAMatch = false;
            }
            // we have not displayed the found result yet, so loop until match.
            while (mSearchEnumerator.MoveNext())
            {
                // Example with matching nodes A then B: the first call selects A and returns, the
                // second resumes after A and selects B, the third exhausts the traversal and
                // reports end of list, and the fourth starts a fresh pass at A.
                SettingsTreeNode current = mSearchEnumerator.Current;

                if (current != null)
                {
                    // A missing filter counts as no match, so the loop runs to the end and the
                    // no-match message is shown.
                    if (mMultiFilter?.IsMatch(current.DisplayName) ?? false)
                    {
                        // Expanding the parent expands every ancestor too, so a match at any
                        // depth is shown.
                        if (current.Parent != null)
                            current.Parent.IsExpanded = true;

                        mSearchFoundAMatch = true;
                        current.IsSelected = true;

                        // enumerator is not disposed, stays at current match, allowing the user to repeat a search after this match to see other matches.
                        return;
                    }
                }
            }

            // If we reached the end of the while loop, then that is the final match. Report results and clear the enumerator.
            new MessageOverlayVM(mSearchFoundAMatch ? LocalizedText.GUIStrings.SearchEndOfList : LocalizedText.GUIStrings.SearchNoMatch, mInfo).Launch();

            // Clearing it makes the next search restart from the first root with the found flag
            // reset.
            mSearchEnumerator?.Dispose();
            mSearchEnumerator = null;
        }

        #endregion Search helpers

        #region Methods/Helpers

        /// <summary>
        /// Get the permission required to add a new object.
        /// </summary>
        protected override Permissions GetAddPermission()
        {
            // Adding is turned off in the constructor's config, and this throws rather than
            // returning a permission.
            throw new Exception("Does not support adding");
        }

        private void BuildSettings()
        {
            bool [] p;
            // The connection is disposed before any node is built; only the permission array is
            // kept.
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                // everyone has the right to use this, but the view will show only the items permitted.
                ProfileDb db = new ProfileDb(dbConnection);
                // Combined permissions for the current employee at the root location, as a bool
                // array indexed by Permissions values.
                p = db.GetEmployeeCombinedPermissions(mInfo.CurrentEmployee.Id, EventLog.ROOT_LOCATION_ID);

            }

            // Top-level nodes pass null as parent, so a match among them expands nothing; the
            // order of these Add calls is the display and search order.
            TreeView.Add(new SettingsTreeNode(LocalizedText.GUIStrings.About, () => { return new AboutVM(mAdminInfo); } , null));

            bool canConfigureNetwork = p[(int) Permissions.ConfigureSystemPermission];
            // Network Setup is always listed; without ConfigureSystemPermission it has no
            // children.
            var networkSetupNode = new SettingsTreeNode(LocalizedText.GUIStrings.NetworkSetup, null);
            if (canConfigureNetwork)
            {
                networkSetupNode.Children.Add(new SettingsTreeNode(LocalizedText.GUIStrings.ServiceConfiguration, () => { return new ServiceInterface.ServiceConfigurationVM(mAdminInfo); }, networkSetupNode));
                // Editors given a delegate returning IsChanged read the manager's change state
                // each time they call it, not a value captured here.
                networkSetupNode.Children.Add(new SettingsTreeNode(LocalizedText.GUIStrings.SMTP, () => { return new SmtpMailServerConfigurationVM(mInfo, delegate { return this.IsChanged; }); }, networkSetupNode));
                networkSetupNode.Children.Add(new SettingsTreeNode(LocalizedText.GUIStrings.Authentication, () => { return new AuthenticationEditorVM(mInfo, delegate { return this.IsChanged; }); }, networkSetupNode));
                networkSetupNode.Children.Add(new SettingsTreeNode(LocalizedText.GUIStrings.ApiTokens, () => { return new ApiTokenEditorVM(mInfo); }, networkSetupNode));
                // Built with only a name and parent, so this leaf has no view-model factory.
                networkSetupNode.Children.Add(new SettingsTreeNode(LocalizedText.GUIStrings.LocalFileServers, networkSetupNode));
            }
            TreeView.Add(networkSetupNode);

            var systemConfigurationNode = new SettingsTreeNode(LocalizedText.GUIStrings.SystemConfiguration, () => { return new SystemObjectsEditorVM(mInfo); }, null);
            // The six editor leaves are added first, so they come before the User Defined Fields
            // and Device Global Settings groups appended later.
            systemConfigurationNode.Children.Add(new SettingsTreeNode(EnumStrings.HotLinkTargetTypes_DashboardTab, () => { return new AdminDashboardCustomEditorVM(this.mInfo); }, systemConfigurationNode));
            systemConfigurationNode.Children.Add(new SettingsTreeNode(LocalizedText.GUIStrings.ProfilePermissions, () => { return new ProfilePermissionsEditorVM(mInfo, delegate { return this.IsChanged; }); }, systemConfigurationNode));
            systemConfigurationNode.Children.Add(new SettingsTreeNode(LocalizedText.GUIStrings.ProfileGranting, () => { return new ProfileGrantingEditorVM(mInfo, delegate { return this.IsChanged; }); }, systemConfigurationNode));
            systemConfigurationNode.Children.Add(new SettingsTreeNode(LocalizedText.GUIStrings.IssuedToolPastDue, () => { return new IssuedToolPastDueTimeVM(mInfo, delegate { return this.IsChanged; }); }, systemConfigurationNode));
            systemConfigurationNode.Children.Add(new SettingsTreeNode(LocalizedText.GUIStrings.TrackingBags, () => { return new AdminTrackingBagsEditorVM(mInfo); }, systemConfigurationNode));
            systemConfigurationNode.Children.Add(new SettingsTreeNode(LocalizedText.GUIStrings.ToolDisplayFormatting, () => { return new ToolDisplayFormattingEditorVM(mInfo, delegate { return this.IsChanged; }); }, systemConfigurationNode));

            var userDefinedFieldsNode = new SettingsTreeNode(LocalizedText.GUIStrings.UserDefinedFields, systemConfigurationNode);
            // Adds one child per UserDefinedFieldTargets value, in the order Enum.GetValues
            // returns. Each loop pass has its own udfType, so each lambda keeps the value it was
            // created with.
            foreach (UserDefinedFieldTargets udfType in Enum.GetValues(typeof(UserDefinedFieldTargets)))
            {
                // Tool gets the dedicated tool editor; every other target uses the generic table
                // editor keyed by its type.
                if (udfType == UserDefinedFieldTargets.Tool) // special case
                {
                    userDefinedFieldsNode.Children.Add(new SettingsTreeNode(LocalizedText.GUIStrings.Tool, () => { return new UserDefinedFieldsEditorVM(mInfo, delegate { return this.IsChanged; }); }, userDefinedFieldsNode));
                }
                else
                {
                    userDefinedFieldsNode.Children.Add(new SettingsTreeNode(udfType.GetUserFacingObjectTypeName(), () => { return new UdfTableEditorVM(udfType, mInfo, delegate { return this.IsChanged; }); }, userDefinedFieldsNode));
                }
            }
            systemConfigurationNode.Children.Add(userDefinedFieldsNode);


            var deviceGlobalSettingsNode = new SettingsTreeNode(LocalizedText.GUIStrings.DeviceGlobalSettings, systemConfigurationNode);
            deviceGlobalSettingsNode.Children.Add(new SettingsTreeNode(LocalizedText.GUIStrings.DeviceUnlockBannerMenuOption, () => { return new DeviceBannerEditorVM(mInfo, delegate { return this.IsChanged; }); }, deviceGlobalSettingsNode));
            deviceGlobalSettingsNode.Children.Add(new SettingsTreeNode(LocalizedText.GUIStrings.DeviceShutdownPowerOffDelayMenuOption, () => { return new DeviceShutdownDelayEditorVM(mInfo, delegate { return this.IsChanged; }); }, deviceGlobalSettingsNode));
            // The display name joins two localized strings with ": ", and search matches against
            // this combined text.
            deviceGlobalSettingsNode.Children.Add(new SettingsTreeNode(LocalizedText.GUIStrings.BadgeScanner + ": " + LocalizedText.GUIStrings.Format, () => { return new BadgeFormatUploadVM(this.mInfo, delegate { return this.IsChanged; }, (x) => this.GetUpdateCallback(x)); }, deviceGlobalSettingsNode));
            systemConfigurationNode.Children.Add(deviceGlobalSettingsNode);
            TreeView.Add(systemConfigurationNode);



            var diagnosticsNode = new SettingsTreeNode(LocalizedText.GUIStrings.Diagnostics, () => { return new DiagnosticsVM(mInfo); }, null);
            TreeView.Add(diagnosticsNode);

            var localSettingsNode = new SettingsTreeNode(LocalizedText.GUIStrings.LocalSettings, null);
            localSettingsNode.Children.Add(new SettingsTreeNode(LocalizedText.GUIStrings.Printers, () => { return new AdminPrintersEditorVM(mInfo); }, localSettingsNode));
            TreeView.Add(localSettingsNode);

        }

        private void UpdateWhileEditingCallback(bool ignoreUpdate, WcfServiceParameters parms)
        {
            if (ignoreUpdate)
                return;

            // just 'refresh' the selected item in the window
            SelectedScreenObject = SelectedScreenObject;
        }

        protected override void OnSelectedScreenObjectChanged(ToolControlSystem.Interfaces.IScreenObject value)
        {
            // Anything that is not a SettingsTreeNode, including null, clears the details area,
            // and the log line then ends right after "is ".
            SettingsTreeNode node = value as SettingsTreeNode;
            DetailsControl = node?.DetailsControlVM;
            Common.Log.Write("Selected object is " + node?.DisplayName);
        }

        #endregion Methods/Helpers

    }
}
