using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using static ToolControlDatabase.Update.DbRowHelper;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for Sessions (a device's uploaded usage sessions, keyed by location and
    /// session number).
    /// </summary>
    public class SessionDb : IDbUpdater<WcfSession>
    {
        private readonly DbConnection mDbConnection;

        public SessionDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfSession session)
        {
            InsertRow(mDbConnection, "Sessions",
                V("LocationID", SqlDbType.Int, session.LocationID),
                V("SessionID", SqlDbType.Int, session.SessionID),
                V("SerialNumber", SqlDbType.Char, session.SerialNumber),
                V("EndTimeString", SqlDbType.Char, session.EndTimeString));
        }

        /// <summary>
        /// The session, or null.
        /// </summary>
        public WcfSession GetFromIndex(int locationId, int sessionId)
        {
            return ReadRows(mDbConnection,
                "SELECT LocationID, SessionID, SerialNumber, EndTimeString FROM Sessions WHERE LocationID = @locationId AND SessionID = @sessionId",
                r => new WcfSession(Convert.ToInt32(r["LocationID"]), Convert.ToInt32(r["SessionID"]),
                    DbRowHelper.String(r, "SerialNumber")?.Trim(), DbRowHelper.String(r, "EndTimeString")?.Trim()),
                V("@locationId", SqlDbType.Int, locationId), V("@sessionId", SqlDbType.Int, sessionId)).FirstOrDefault();
        }
    }
}
