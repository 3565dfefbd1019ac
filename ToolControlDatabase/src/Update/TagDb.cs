using System;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for Tags: each RFID or bar code tag belongs to one tool, location, master tool
    /// or tracking bag.
    /// </summary>
    public class TagDb
    {
        private readonly DbConnection mDbConnection;

        public TagDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfTag tag)
        {
            using (var command = DalFactory.GetDbCommand(@"INSERT INTO Tags (Tag, ToolID, LocationID, MasterToolID, TrackingID)
                VALUES (@tag, @toolId, @locationId, @masterToolId, @trackingId)", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@tag", SqlDbType.NVarChar, tag.Tag));
                command.Parameters.Add(DalFactory.GetDbParameter("@toolId", SqlDbType.Int, tag.ToolId));
                command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, tag.LocationId));
                command.Parameters.Add(DalFactory.GetDbParameter("@masterToolId", SqlDbType.Int, tag.MasterToolID));
                command.Parameters.Add(DalFactory.GetDbParameter("@trackingId", SqlDbType.Int, tag.TrackingID));
                command.ExecuteNonQuery();
            }
        }

        public void Delete(string tag)
        {
            using (var command = DalFactory.GetDbCommand("DELETE FROM Tags WHERE Tag = @tag", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@tag", SqlDbType.NVarChar, tag));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Null when the tag is unknown.
        /// </summary>
        public WcfTag GetByTag(string tag)
        {
            return Get("Tag = @value", SqlDbType.NVarChar, tag);
        }

        /// <summary>
        /// The tag of the tracking bag, or null.
        /// </summary>
        public WcfTag GetByTrackingId(int trackingId)
        {
            return Get("TrackingID = @value", SqlDbType.Int, trackingId);
        }

        private WcfTag Get(string filter, SqlDbType type, object value)
        {
            using (var command = DalFactory.GetDbCommand("SELECT * FROM Tags WHERE " + filter, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@value", type, value));
                using (var dr = command.ExecuteReader())
                {
                    if (!dr.Read())
                    {
                        return null;
                    }
                    return new WcfTag(Convert.ToString(dr["Tag"]), DbRowHelper.NullableInt(dr, "ToolID"), DbRowHelper.NullableInt(dr, "LocationID"),
                        DbRowHelper.NullableInt(dr, "MasterToolID"), DbRowHelper.NullableInt(dr, "TrackingID"));
                }
            }
        }
    }
}
