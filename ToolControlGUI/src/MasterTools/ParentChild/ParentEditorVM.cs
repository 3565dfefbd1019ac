/*
 * Edits the child list of a kit parent tool. The editor is shown only when the selected id names
 * an existing tool whose issue behavior is Kit. Rows are loaded by parent id, and overlay edits
 * arrive through CommitTemplateToolEdits, which adds or reselects a row and marks the editor
 * changed. GetUpdate turns the current rows plus the two parent flags into a KitParentData, or
 * returns null when nothing changed. RefreshDisplaySpecialHandling reloads those flags from the
 * stored parent.
 */
using System.Linq;
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Wcf;
using ToolControlDatabase.Getters;
using ToolControlSystem;
using ToolControlSystem.Enums;


namespace ToolControlGUI.MasterTools.ParentChild
{
    public class ParentEditorVM : AbstractParentChildEditorVM
    {
        

        public ParentEditorVM(IDisplayManagerInfo info) : base(info, true)
        {
        }

        protected override bool GetShow(DbConnection dbConnection, int id)
        {
            var parent = new WcfMasterToolGetter(dbConnection, mInfo.UserDefinedFieldCache, null, null).GetByPrimaryKey(id);
            // An id with no stored tool hides the editor.
            if (parent == null) { return false; }
            return parent.IssueBehavior == IssueBehavior.Kit;
        }
        protected override IEnumerable<MasterKitToolDisplay> GetMasterKitToolDisplay(DbConnection dbConnection, int id)
        {
            return new WcfMasterToolParentChildGetter(dbConnection, null, null).FilterByParentId(id).
                Select(ti => new MasterKitToolDisplay(ti, dbConnection, true, mInfo.UserDefinedFieldCache));
        }




        /// <summary>
        /// Builds one link per current row, with mSelectedId as the parent and the row's tool id,
        /// location and quantities as the child. Returns null when IsChanged is false.
        /// </summary>
        public KitParentData GetUpdate()
        {
            if (IsChanged)
            {
                List<WcfMasterToolParentChild> childList = new List<WcfMasterToolParentChild>();
                foreach (MasterKitToolDisplay display in mItems)
                { childList.Add(new WcfMasterToolParentChild(mSelectedId, display.MasterTool.Id, display.KitTool.LocationGenericsId, display.KitTool.MinQuantity, display.KitTool.ReloadQuantity)); }
                    return new KitParentData
                {
                    ChildList = childList.ToArray(),
                    RecordChildEvents = RecordChildEvents,
                    StatusOnTemplateMismatch = StatusOnTemplateMismatch,
                };
            }
            return null;
        }




       



        protected override void CommitTemplateToolEdits(MasterKitToolDisplay kitTemplateToolDisplay)
        {
            // When the list is empty before the first child is added, StatusOnTemplateMismatch is
            // switched on.
            if (mItems.Count() == 0) { StatusOnTemplateMismatch = true; }
            // If the same display instance was edited again, it is not added a second time, so
            // re-editing an existing row does not duplicate it.
            if (!mItems.Contains(kitTemplateToolDisplay))
            {
                mItems.Add(kitTemplateToolDisplay);
            }
            SelectedItem = kitTemplateToolDisplay;
            IsChanged = true;
        }


        protected override void RefreshDisplaySpecialHandling(DbConnection dbConnection)
        {
            // The backing fields are written directly, and notifications are raised by hand so
            // bound views pick up the reloaded flags.
            WcfMasterTool newParent = new WcfMasterToolGetter(dbConnection, mInfo.UserDefinedFieldCache, null, null).GetByPrimaryKey(mSelectedId);
            mRecordChildEvents = newParent.RecordChildEvents;
            mStatusOnTemplateMismatch = newParent.StatusOnTemplateMismatch;
            OnPropertyChanged(nameof(RecordChildEvents));
            OnPropertyChanged(nameof(StatusOnTemplateMismatch));
        }
    }





    /// <summary>
    /// The payload GetUpdate returns: the full replacement child list and the parent's two flags.
    /// </summary>
    public class KitParentData
    {
        public WcfMasterToolParentChild[] ChildList;
        public bool RecordChildEvents;
        public bool StatusOnTemplateMismatch;
    }

}
