using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using static ToolControlDatabase.Update.DbRowHelper;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for PocketSignatures (the trained detection signature of each pocket) of one
    /// device location.
    /// </summary>
    public class PocketSignaturesDb : ToolControlSystem.Interfaces.IDbUpdaterBulk<WcfPocketSignature>
    {
        private const string Columns = "ps.PocketID, ps.TimeUpdated, ps.TrainingType, ps.Signature, ps.Constants";

        private readonly DbConnection mDbConnection;
        private readonly int mDeviceLocationId;

        public PocketSignaturesDb(DbConnection dbConnection, int deviceLocationId)
        {
            mDbConnection = dbConnection;
            mDeviceLocationId = deviceLocationId;
        }

        public void Add(WcfPocketSignature signature)
        {
            InsertRow(mDbConnection, "PocketSignatures",
                V("PocketID", SqlDbType.Int, signature.PocketID),
                V("TimeUpdated", SqlDbType.DateTime, signature.TimeUpdated),
                V("TrainingType", SqlDbType.Int, (int)signature.TrainingType),
                V("Signature", SqlDbType.NVarChar, signature.Signature ?? string.Empty),
                V("Constants", SqlDbType.NVarChar, signature.Constants));
        }

        /// <summary>
        /// The signatures a join restores from the service, written one by one.
        /// </summary>
        public void Add(List<WcfPocketSignature> signatures)
        {
            signatures.ForEach(Add);
        }

        public void Update(WcfPocketSignature signature)
        {
            DbRowHelper.Update(mDbConnection, "PocketSignatures", V("PocketID", SqlDbType.Int, signature.PocketID),
                V("TimeUpdated", SqlDbType.DateTime, signature.TimeUpdated),
                V("TrainingType", SqlDbType.Int, (int)signature.TrainingType),
                V("Signature", SqlDbType.NVarChar, signature.Signature ?? string.Empty),
                V("Constants", SqlDbType.NVarChar, signature.Constants));
        }

        public void Delete(int pocketId)
        {
            DbRowHelper.Delete(mDbConnection, "PocketSignatures", V("PocketID", SqlDbType.Int, pocketId));
        }

        /// <summary>
        /// The pocket's signature, or null.
        /// </summary>
        public WcfPocketSignature GetByPocketId(int pocketId)
        {
            return ReadRows(mDbConnection, "SELECT " + Columns + " FROM PocketSignatures AS ps WHERE ps.PocketID = @pocketId", Read,
                V("@pocketId", SqlDbType.Int, pocketId)).FirstOrDefault();
        }

        /// <summary>
        /// The signatures of the drawer's pockets at this device location.
        /// </summary>
        public List<WcfPocketSignature> GetListForDrawer(int drawer)
        {
            return ReadRows(mDbConnection,
                "SELECT " + Columns + " FROM PocketSignatures AS ps INNER JOIN Pockets AS p ON p.ID = ps.PocketID " +
                "WHERE p.Drawer = @drawer AND p.LocationID = @locationId ORDER BY ps.PocketID", Read,
                V("@drawer", SqlDbType.Int, drawer), V("@locationId", SqlDbType.Int, mDeviceLocationId));
        }

        /// <summary>
        /// Refreshes the detection data of a pocket: the part number of its master tool and the
        /// tolerance that applies, the pocket's own, else its master tool's default, else the
        /// device's.
        /// </summary>
        public void RefreshCache(PocketDetectionCache cache, int deviceTolerance)
        {
            var row = ReadRows(mDbConnection,
                "SELECT p.Tolerance, mt.DefaultTolerance, mt.PartNumber FROM Pockets AS p LEFT JOIN MasterTools AS mt ON mt.ID = p.MasterToolID WHERE p.ID = @pocketId",
                r => (pocket: NullableInt(r, "Tolerance"), master: NullableInt(r, "DefaultTolerance"), partNumber: DbRowHelper.String(r, "PartNumber")),
                V("@pocketId", SqlDbType.Int, cache.PocketID)).FirstOrDefault();
            if (row.partNumber == null && row.pocket == null && row.master == null)
            {
                cache.Tolerance = deviceTolerance;
                return;
            }
            cache.PartNumber = row.partNumber;
            cache.Tolerance = row.pocket ?? row.master ?? deviceTolerance;
        }

        private static WcfPocketSignature Read(DbDataReader r)
        {
            return new WcfPocketSignature
            {
                PocketID = Convert.ToInt32(r["PocketID"]),
                TimeUpdated = Convert.ToDateTime(r["TimeUpdated"]),
                TrainingType = (PocketTrainingTypes)Convert.ToInt32(r["TrainingType"]),
                Signature = DbRowHelper.String(r, "Signature"),
                Constants = DbRowHelper.String(r, "Constants")
            };
        }
    }
}
