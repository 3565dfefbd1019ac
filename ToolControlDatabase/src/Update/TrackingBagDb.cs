using System.Data;
using System.Data.Common;
using static ToolControlDatabase.Update.DbRowHelper;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for TrackingBags: a bag is only an id given by the database (its tag is a row
    /// of Tags).
    /// </summary>
    public class TrackingBagDb
    {
        private readonly DbConnection mDbConnection;

        public TrackingBagDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        /// <summary>
        /// Adds a bag and returns its id.
        /// </summary>
        public int Add()
        {
            string sql = DalFactory.SQLEngine == DalFactory.SQLEngineType.SQLServer
                ? "INSERT INTO TrackingBags OUTPUT INSERTED.ID DEFAULT VALUES;"
                : "INSERT INTO TrackingBags DEFAULT VALUES; " + DalFactory.SELECT_LAST_INSERTED_ROW;
            return System.Convert.ToInt32(Scalar(mDbConnection, sql));
        }

        public void Delete(int id)
        {
            DbRowHelper.Delete(mDbConnection, "TrackingBags", V("ID", SqlDbType.Int, id));
        }
    }
}
