using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for MasterToolsData, one row of signature constants per master tool.
    /// </summary>
    public class MasterToolsDataDb : IDbUpdater<WcfMasterToolData>, IDbUpdaterBulk<WcfMasterToolData>
    {
        private readonly DbConnection mDbConnection;

        public MasterToolsDataDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfMasterToolData data)
        {
            Execute("INSERT INTO MasterToolsData (MasterToolID, SignatureConstants) VALUES (@masterToolId, @signatureConstants)", data.MasterToolId, data.SignatureConstants);
        }

        public void Add(List<WcfMasterToolData> data)
        {
            data.ForEach(Add);
        }

        public void Update(WcfMasterToolData data)
        {
            Execute("UPDATE MasterToolsData SET SignatureConstants = @signatureConstants WHERE MasterToolID = @masterToolId", data.MasterToolId, data.SignatureConstants);
        }

        public void Delete(int masterToolId)
        {
            Execute("DELETE FROM MasterToolsData WHERE MasterToolID = @masterToolId", masterToolId, null);
        }

        private void Execute(string sql, int masterToolId, string signatureConstants)
        {
            using (var command = DalFactory.GetDbCommand(sql, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@masterToolId", SqlDbType.Int, masterToolId));
                command.Parameters.Add(DalFactory.GetDbParameter("@signatureConstants", SqlDbType.NVarChar, signatureConstants));
                command.ExecuteNonQuery();
            }
        }
    }
}
