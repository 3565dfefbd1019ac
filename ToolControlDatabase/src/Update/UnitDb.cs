using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using static ToolControlDatabase.Update.DbRowHelper;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for Units (issue units of master tools) and their names.
    /// </summary>
    public class UnitDb : IDbUpdater<WcfUnit>, IDbUpdaterBulk<WcfUnit>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;

        public UnitDb(DbConnection dbConnection, bool useDbIdentity = false)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        public void Add(WcfUnit unit)
        {
            int textId = TextTableDb.AddText(mDbConnection, mUseDbIdentity, unit.CustomText);
            unit.Id = Insert(mDbConnection, "Units", mUseDbIdentity, "ID", unit.Id,
                V("CustomTextID", SqlDbType.Int, textId),
                V("AllowDecimals", SqlDbType.Bit, unit.AllowDecimals));
        }

        /// <summary>
        /// Writes the units with their own ids.
        /// </summary>
        public void Add(List<WcfUnit> units)
        {
            var db = new UnitDb(mDbConnection, false);
            units.ForEach(db.Add);
        }

        public void Update(WcfUnit unit)
        {
            int textId = TextTableDb.UpdateText(mDbConnection, mUseDbIdentity, "Units", "CustomTextID", "ID", unit.Id, unit.CustomText);
            DbRowHelper.Update(mDbConnection, "Units", V("ID", SqlDbType.Int, unit.Id),
                V("CustomTextID", SqlDbType.Int, textId),
                V("AllowDecimals", SqlDbType.Bit, unit.AllowDecimals));
        }

        public void Delete(WcfUnit unit)
        {
            // Master tools issued in this unit fall back to no unit.
            Execute(mDbConnection, "UPDATE MasterTools SET IssueUnit = NULL WHERE IssueUnit = @id", V("@id", SqlDbType.Int, unit.Id));
            TextTableDb.DeleteRowAndText(mDbConnection, "Units", "CustomTextID", "ID", unit.Id);
        }
    }
}
