/*
 * Filters tool displays by status type, keeping a tool when one of its active statuses has a
 * chosen type. The constructor picks its starting selection in priority order: two fixed status
 * types when showConfirmVerify is set, every status type when showAllStatuses is set, otherwise
 * the single initialStatusId if it exists. The modify command offers only status types assigned to
 * tools, sorted by display name, with current picks checked. Every path updates mStatusTypeIds
 * through OnStatusTypesSelectedCallback, which adds or removes FilterDelegate with the filter
 * manager.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Getters;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlGUI.Tools;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.Filters
{
    public class ToolDisplayStatusFilter : AbstractFilterCandidate
    {
        #region Fields

        private readonly IDisplayManagerInfo mInfo;
        private List<int> mStatusTypeIds = new List<int>();

        #endregion

        #region Constructor

        public ToolDisplayStatusFilter(IFilterManager boss, IDisplayManagerInfo info, int? initialStatusId = null, bool showConfirmVerify = false, bool showAllStatuses = false) : base(boss, info, FilterKeys.StatusTypes, GUIStrings.Status, Brushes.White, @"Info_Image")
        {
            mInfo = info;
            // The flags are checked in order, so showConfirmVerify wins over showAllStatuses, and
            // either one causes initialStatusId to be ignored.
            if (showConfirmVerify)
            {
                var confVerStatus = new List<IScreenObject>();
                using (var dbCon = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    dbCon.Open();
                    var statusTypeGetter = new WcfStatusTypeGetter(dbCon);
                    confVerStatus.Add(statusTypeGetter.GetByPrimaryKey(16));
                    confVerStatus.Add(statusTypeGetter.GetByPrimaryKey(29));
                }
                OnStatusTypesSelectedCallback(confVerStatus);
            }
            else if (showAllStatuses)
            {
                var statusesToReturn = new List<IScreenObject>();
                using (var dbCon = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    dbCon.Open();
                    var statusTypeGetter = new WcfStatusTypeGetter(dbCon);
                    // Selecting every status type activates the filter with all their ids, so a
                    // tool passes whenever it has an active status of any listed type.
                    statusesToReturn.AddRange(statusTypeGetter.GetAll());
                }
                OnStatusTypesSelectedCallback(statusesToReturn);
            }
            else if (initialStatusId != null)
            {
                WcfStatusType statusType;
                using (var dbCon = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    dbCon.Open();

                    statusType = new WcfStatusTypeGetter(dbCon).GetByPrimaryKey(initialStatusId.Value);
                }
                // An id with no matching status type leaves the filter inactive.
                if (statusType != null)
                {
                    OnStatusTypesSelectedCallback(new List<IScreenObject> { statusType });
                }
            }
        }

        #endregion

        #region Overrides

        protected override void ModifyCommandExecute()
        {
            List<WcfStatusType> statusTypes;
            using (var dbCon = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbCon.Open();

                // Only status types assigned to tools are offered here, unlike the showAllStatuses
                // path, which selects all of them.
                statusTypes = new WcfStatusTypeGetter(dbCon).FilterByAssignedToTools();
            }
            new MultiItemSelectVM(mInfo, $"{GUIStrings.FilterBy} {GUIStrings.Status}", statusTypes.Select(st => new SelectableScreenObject(st, mStatusTypeIds.Contains(st.Id))).OrderBy(st => st.DisplayName), OnStatusTypesSelectedCallback, false, true, false, 3, 3, true, null, HorizontalAlignment.Center, VerticalAlignment.Center).Launch();
        }

        protected override void ClearCommandExecute()
        {
            mStatusTypeIds.Clear();
            base.ClearCommandExecute();
        }

        #endregion

        #region Private Methods

        private void OnStatusTypesSelectedCallback(List<IScreenObject> selectedItems)
        {
            // A null or empty selection clears the ids and deactivates the filter; otherwise the
            // selection replaces the stored ids rather than merging with them.
            if (selectedItems == null || selectedItems.Count == 0)
            {
                mStatusTypeIds.Clear();
                IsActive = false;
            }
            else
            {
                IsActive = true;
                mStatusTypeIds = selectedItems.Select(t => t.Id).ToList();
            }
            if (IsActive)
                mBoss.AddFilter(mKey, FilterDelegate);
            else
                mBoss.RemoveFilter(mKey);
        }

        protected override bool FilterDelegate(object item)
        {
            var tool = item as ToolDisplay;
            // A tool matches only through statuses whose IsActive is true; for example, with ids
            // {5}, a tool whose only type-5 status is inactive fails.
            return tool != null && mStatusTypeIds.Any(t => tool.ToolStatusesCollection.Any(ts => ts.StatusType.Id == t && ts.IsActive));
        }

        #endregion
    }
}
