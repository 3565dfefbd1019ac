/*
 * Provides the master tool list screen on top of the shared display manager base: the base is
 * given an editor, four filter choices, an update event and an add permission, and the collection
 * view filter is then pointed at MasterToolsListViewFilter. Picking the Tag choice opens a scan
 * prompt, and the scanned tag is resolved through the database to a master tool (directly or
 * through a tool instance), which is then selected, possibly followed by a commit overlay. Picking
 * Issue Behavior opens a multi-select whose results are stored in mBehaviorFilters and read by the
 * filter. Choosing any other option discards those stored behaviors.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlGUI.Tools;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools
{
    public class MasterToolsManager : BaseDisplayManager
    {
        /// <summary>
        /// Issue behaviors picked in the multi-select. While the Issue Behavior choice is active,
        /// only master tools whose behavior is in this list pass the filter, so an empty list hides
        /// every item. The callback appends to the list, and FilterChoiceIndexChanged clears it.
        /// </summary>
        private List<IssueBehavior> mBehaviorFilters = new List<IssueBehavior>();

        /// <summary>
        /// allowEdits goes both to the details editor and to the base; the type-constrained
        /// subclass passes false here.
        /// </summary>
        public MasterToolsManager(IDisplayManagerInfo info, bool allowEdits = true)
            : base(info, new AdminDisplayManagerConfig
            {
                DetailsControl = new MasterToolMainEditorVM(info, allowEdits),
                FilterChoices = new List<string>
                {
                    ToolControlSystem.LocalizedText.GUIStrings.PartNumber,
                    ToolControlSystem.LocalizedText.GUIStrings.Description,
                    ToolControlSystem.LocalizedText.GUIStrings.Tag,
                    ToolControlSystem.LocalizedText.GUIStrings.IssueBehavior,
                },
                BatchObjectUpdateEvent = info.EventManager.GetEvent<MasterToolUpdateEvent>(),
                AddPermission = Permissions.Tools_Create
            }, ConditionLocations.MasterTool_GetWcfObjectById, ConditionLocations.GenericDisplayManager_ApplyChildEditorChanges_Fail_MasterTool, ConditionLocations.GenericDisplayManager_VerifyChildEditorChangesCorrect_Fail_MasterTool, ConditionLocations.MasterTool_Refresh_Fail, ConditionLocations.MasterTool_AddNewFailed, ConditionLocations.MasterTool_BatchUpdate_Fail, allowEdits)
        {
            // Set after the base constructor has run, so it overrides whatever filter the base
            // installed; a subclass may replace it again.
            ScreenObjectCollectionView.Filter = MasterToolsListViewFilter;
        }

        protected override List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection)
        {
            // Each getter result is cast to IScreenObject so the base can hold the items in its
            // generic list.
            return new WcfMasterToolGetter(dbConnection, mInfo.UserDefinedFieldCache).GetAll().Cast<IScreenObject>().ToList();
        }

        protected override IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId)
        {
            return new WcfMasterToolGetter(dbConnection, mInfo.UserDefinedFieldCache).GetByPrimaryKey(itemId);
        }

        protected override void FilterChoiceIndexChanged(int newIndex)
        {
            // Indices are looked up by localized text on every call rather than kept as fixed
            // positions; a missing choice gives -1, which matches no real selection.
            int idxTag = FilterDropDownChoices.IndexOf(ToolControlSystem.LocalizedText.GUIStrings.Tag);
            int idxBehavior = FilterDropDownChoices.IndexOf(ToolControlSystem.LocalizedText.GUIStrings.IssueBehavior);

            // Leaving the behavior choice drops the stored behaviors and their joined text, so
            // returning to it starts from an empty selection.
            if (newIndex != idxBehavior && mBehaviorFilters.Count > 0)
            {
                mBehaviorFilters.Clear();
                FilterText = null;
            }

            if (newIndex == idxTag)
            {
                // The scan result arrives later in OnTagScanReceived; the filter text is emptied
                // right away, and the base handler is not called for this choice.
                UserScanRequestVM tagRequest = new UserScanRequestVM(ToolControlSystem.LocalizedText.GUIStrings.TagScanPrompt, OnTagScanReceived, mInfo);
                tagRequest.Launch();
                FilterText = string.Empty;
            }
            else if (newIndex == idxBehavior)
            {
                // The text box is disabled because, for this choice, its text only shows the
                // joined names set by the selection callback.
                FilterTextDisabled = true;

                // Virtual so a subclass can offer fewer behaviors than the full enumeration.
                List<NameId> nameIds = GetSelectableIssueBehaviors();

                Shared.SelectorLists.MultiItemSelectVM multiSelect = new Shared.SelectorLists.MultiItemSelectVM(mInfo, ToolControlSystem.LocalizedText.GUIStrings.Select + " " + ToolControlSystem.LocalizedText.GUIStrings.IssueBehavior,
                    nameIds.Select(b => new Shared.SelectorLists.SelectableScreenObject(b)),
                    OnBehaviorsSelectedCallback);
                multiSelect.Launch();
            }
            else
            {
                FilterTextDisabled = false;

                // Only the remaining choices, such as part number and description, reach the base
                // handling.
                base.FilterChoiceIndexChanged(newIndex);
            }
        }

        protected virtual List<NameId> GetSelectableIssueBehaviors()
        {
            return NameId.ConvertEnumeration<IssueBehavior>();
        }

        private void OnBehaviorsSelectedCallback(List<IScreenObject> behaviors)
        {
            // Each selectable item's Id is the enum's integer value, so casting it back gives the
            // behavior that the filter compares against.
            mBehaviorFilters.AddRange(behaviors.Select(b => (IssueBehavior)b.Id));

            // The display names are joined with ", ", so two selected behaviors show as "first,
            // second" in the disabled filter box.
            SetFilterTextWithoutDelay(String.Join(", ", behaviors.Select(b => b.DisplayName).ToArray()));
        }

        private void OnTagScanReceived(string tag)
        {
            // A null tag skips every lookup, but it still falls through to resetting the filter
            // choice at the end.
            if (tag != null)
            {
                int? masterToolId = null;
                int? toolId = null;
                bool showControl = false;
                bool goBackAFter = false;

                // The connection is only used for lookups and is disposed before any selection
                // change or overlay happens.
                using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    conn.Open();

                    WcfTag wt = new TagDb(conn).GetByTag(tag);

                    if (wt != null)
                    {
                        // A tag bound directly to a master tool takes precedence. Otherwise a
                        // tool-instance tag is resolved to its master tool, along with permission
                        // and location data.
                        if (wt.MasterToolID != null)
                        {
                            masterToolId = wt.MasterToolID.Value;
                        }
                        else if (wt.ToolId != null)
                        {
                            WcfTool wTool = new WcfToolGetter(conn).GetByPrimaryKey(wt.ToolId.Value);
                            if (wTool != null)
                            {
                                masterToolId = wTool.MasterToolID;
                                // The commit overlay is offered only if the current employee holds
                                // Tools_Commit at the tool's home location.
                                showControl = new LocationTreeDb(conn).PermissionCheck(mInfo.CurrentEmployee.Id, wTool.HomeLocationID, Permissions.Tools_Commit);
                                toolId = wTool.ID;
                                // goBackAFter is true when IsDescendant returns false for the
                                // current location (Id1) and the tool's home location (Id2); it
                                // only adds a message after the commit overlay.
                                goBackAFter = !new LocationTreeDb(conn).IsDescendant(new WcfIdRelation { Id1 = mInfo.CurrentLocation.Id, Id2 = wTool.HomeLocationID });
                            }
                        }
                    }
                }

                if (masterToolId != null)
                {
                    // The selection is searched for in the loaded collection only; if the master
                    // tool is not in it, FirstOrDefault leaves the selection null.
                    SelectedScreenObject = CollectionItems.FirstOrDefault(item => item.Id == masterToolId);
                    if (toolId != null)
                    {
                        MasterToolMainEditorVM editor = DetailsControl as MasterToolMainEditorVM;
                        if (editor != null)
                        {
                            ((MasterToolMainEditorVM)DetailsControl).InstanceSubTabSelected = true;
                            if (showControl)
                            {
                                new CommitToolOverlayVM(mInfo, mInfo.CurrentEmployee, toolId.Value).Launch();
                                if (goBackAFter)
                                {
                                    new MessageOverlayVM(ToolControlSystem.LocalizedText.GUIStrings.LocationFilterExcludesItem, mInfo).Launch();
                                }
                            }
                            else
                            {
                                // Shown instead of the commit overlay when the Tools_Commit check
                                // failed.
                                new MessageOverlayVM(ToolControlSystem.LocalizedText.GUIStrings.InsufficientPermissions + ": " + ToolControlSystem.LocalizedText.GUIStrings.View + " " + ToolControlSystem.LocalizedText.GUIStrings.Tool, mInfo).Launch();
                            }
                        }
                    }
                }
                else
                {
                    // An unknown tag, or a tool-instance tag whose tool was not found, clears the
                    // selection.
                    SelectedScreenObject = null;
                }
            }

            // Whatever the scan outcome, the filter choice is moved back to Part Number.
            SelectedFilterChoiceIndex = FilterDropDownChoices.IndexOf(ToolControlSystem.LocalizedText.GUIStrings.PartNumber);
        }

        /// <summary>
        /// The checks run in a fixed order. Items that are not master tools, or whose Deactivated
        /// flag differs from ShowDeactivated, are rejected first. Next the behavior list decides.
        /// Then an active multi-filter matches part number or description. With no active
        /// multi-filter, everything left passes.
        /// </summary>
        protected bool MasterToolsListViewFilter(object item)
        {
            WcfMasterTool masterTool = item as WcfMasterTool;
            if (masterTool == null || masterTool.Deactivated != ShowDeactivated)
            {
                return false;
            }

            // Under the behavior choice the text-based multi-filter is ignored, and only the list
            // membership counts.
            if (mSelectedFilterChoiceIndex == FilterDropDownChoices.IndexOf(ToolControlSystem.LocalizedText.GUIStrings.IssueBehavior))
            {
                return mBehaviorFilters.Contains(masterTool.IssueBehavior);
            }

            // A null multi-filter counts as inactive.
            if (mMultiFilter?.IsActive ?? false)
            {
                if (mSelectedFilterChoiceIndex == FilterDropDownChoices.IndexOf(ToolControlSystem.LocalizedText.GUIStrings.PartNumber))
                {
                    return mMultiFilter.IsMatch(masterTool.PartNumber);
                }
                else if (mSelectedFilterChoiceIndex == FilterDropDownChoices.IndexOf(ToolControlSystem.LocalizedText.GUIStrings.Description))
                {
                    return mMultiFilter.IsMatch(masterTool.Description);
                }
                else
                {
                    // An active multi-filter under any other choice, including Tag, rejects every
                    // item.
                    return false;
                }
            }

            return true;
        }

        protected override void ExecuteClearFilterText()
        {
            // Under the behavior choice, clearing switches the choice to Part Number instead of
            // calling the base text clearing.
            if (SelectedFilterChoiceIndex == FilterDropDownChoices.IndexOf(ToolControlSystem.LocalizedText.GUIStrings.IssueBehavior))
            {
                SelectedFilterChoiceIndex = FilterDropDownChoices.IndexOf(ToolControlSystem.LocalizedText.GUIStrings.PartNumber);
            }
            else
            {
                base.ExecuteClearFilterText();
            }
        }

        protected override void HotLinkSpecialHandler(HotLinkNavigationInfo hotLink)
        {
            // Only the maintenance sub-tab target gets special handling; all other hot-link types
            // are left unchanged here.
            if (hotLink.Type == HotLinkTargetTypes.ToolsTabMaintenanceSubTab)
            {
                (DetailsControl as MasterToolMainEditorVM).MaintenanceSubTabSelected = true;
            }
        }
    }
}
