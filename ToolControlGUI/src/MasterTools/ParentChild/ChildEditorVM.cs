/*
 * Lists every parent-child link in which the selected tool is the child. It passes false to the
 * base editor and reports that the kit cannot be modified from this side. The list is shown for
 * any id.
 */
using System.Linq;
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Wcf;
using ToolControlDatabase.Getters;
using ToolControlSystem;


namespace ToolControlGUI.MasterTools.ParentChild
{
    public class ChildEditorVM : AbstractParentChildEditorVM
    {
        public ChildEditorVM(IDisplayManagerInfo info) : base(info, false)
        {
        }

        protected override bool CanModifyKit() { return false; }
        protected override bool GetShow(DbConnection dbConnection, int id) { return true; }
        protected override IEnumerable<MasterKitToolDisplay> GetMasterKitToolDisplay(DbConnection dbConnection, int id)
        {
            // Each link row is built with false as its third argument. The parent editor builds
            // its rows with true.
            return new WcfMasterToolParentChildGetter(dbConnection, null, null).FilterByChildId(id).
                Select(ti => new MasterKitToolDisplay(ti, dbConnection, false, mInfo.UserDefinedFieldCache));
        }
    }
}
