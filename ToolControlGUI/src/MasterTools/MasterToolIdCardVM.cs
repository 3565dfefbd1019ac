/*
 * Fills the base tool ID card with a master tool, reading it by primary key over a fresh
 * connection on each selection change.
 */
using System.Data.Common;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlGUI.Tools;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools
{
    public class MasterToolIdCardVM : ToolIdCardVM
    {
        public MasterToolIdCardVM(IDisplayManagerInfo info) : base(info)
        {
        }

        protected override void ChangeSelection(int id)
        {
            using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                MasterTool = new WcfMasterToolGetter(conn, mInfo.UserDefinedFieldCache).GetByPrimaryKey(id);
            }
        }
    }
}
