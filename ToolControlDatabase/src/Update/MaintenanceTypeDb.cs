using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlDatabase.Getters;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using static ToolControlDatabase.Update.DbRowHelper;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for MaintenanceTypes (calibration, inspection and user-defined kinds) and
    /// their names.
    /// </summary>
    public class MaintenanceTypeDb : IDbUpdater<WcfMaintenanceType>, IDbUpdaterBulk<WcfMaintenanceType>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;

        public MaintenanceTypeDb(DbConnection dbConnection, bool useDbIdentity = false)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        public void Add(WcfMaintenanceType maintenanceType)
        {
            int textId = TextTableDb.AddText(mDbConnection, mUseDbIdentity, maintenanceType.CustomText);
            maintenanceType.Id = Insert(mDbConnection, "MaintenanceTypes", mUseDbIdentity, "ID", maintenanceType.Id,
                V("CustomTextID", SqlDbType.Int, textId));
        }

        public void Add(List<WcfMaintenanceType> maintenanceTypes)
        {
            var db = new MaintenanceTypeDb(mDbConnection, false);
            maintenanceTypes.ForEach(db.Add);
        }

        public void Update(WcfMaintenanceType maintenanceType)
        {
            TextTableDb.UpdateText(mDbConnection, mUseDbIdentity, "MaintenanceTypes", "CustomTextID", "ID", maintenanceType.Id, maintenanceType.CustomText);
        }

        /// <summary>
        /// Deletes the type with its audit links; master maintenances of the type must be gone
        /// already (the validator refuses deleting a type in use).
        /// </summary>
        public void Delete(WcfMaintenanceType maintenanceType)
        {
            DbRowHelper.Delete(mDbConnection, "AuditTypes_MaintenanceTypes", V("MaintenanceTypeID", SqlDbType.Int, maintenanceType.Id));
            TextTableDb.DeleteRowAndText(mDbConnection, "MaintenanceTypes", "CustomTextID", "ID", maintenanceType.Id);
        }

        public List<WcfMaintenanceType> GetListOfAll()
        {
            return new WcfMaintenanceTypeGetter(mDbConnection).GetAll();
        }
    }
}
