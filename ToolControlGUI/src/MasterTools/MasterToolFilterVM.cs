/*
 * Supplies the items for a master tool combo box filter by reading every master tool over a fresh
 * database connection. Deactivated tools are dropped unless the filter was built with
 * includeDeactivated set. Both overrides apply the same deactivation rule, so a full load and a
 * single refreshed item agree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools
{
    public class MasterToolFilterVM : AbstractComboBoxFilterVM
    {
        #region Constructors and Initializer

        public MasterToolFilterVM(IDisplayManagerInfo info, Action changed, bool includeDeactivated = false) : base(info, changed, includeDeactivated:includeDeactivated)
        {
        }

        #endregion Constructors and Initializer

        #region Overridden Methods

        protected override IEnumerable<IScreenObject> GetAllItems()
        {
            List<WcfMasterTool> toolList;
            // The connection is closed before filtering; the Where below runs lazily over the list
            // already loaded, so enumerating it touches no database.
            using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                toolList = new WcfMasterToolGetter(conn, mInfo.UserDefinedFieldCache).GetAll();
            }

            //Starts with full list, then removed deactivated if needed
            if (mIncludeDeactivated)
            {
                return toolList;
            }
            else
            {
                return toolList.Where(mt => mt.Deactivated == false);
            }

        }

        protected override IScreenObject GetUpdatedItem(int itemId)
        {
            using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                var item = new WcfMasterToolGetter(conn, mInfo.UserDefinedFieldCache).GetByPrimaryKey(itemId);
                // Yields null when the key matches nothing, or when the tool is deactivated and
                // deactivated tools are excluded; for a missing item, item?.Deactivated is null,
                // which does not equal false.
                return mIncludeDeactivated || item?.Deactivated == false ? (IScreenObject)item : null;
            }
        }
        #endregion Overridden Methods
    }
}
