/*
 * Stores and removes the per-location settings rows of the Configs table. The single-row Add and
 * Update put parameter placeholders in their SQL text and fill them through AddParams. The
 * placeholder names in both statements and the parameters AddParams creates therefore form one
 * shared list that must be kept in step. The bulk Add takes a separate path: it copies each config
 * into an in-memory DataTable and hands that to DalFactory.BulkInsert, so a new column has to be
 * added there as well. Reads are passed to WcfConfigGetter over the same connection, and every
 * write or delete finds its row by LocationID.
 */
using ToolControlSystem;
using System.Collections.Generic;
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for the Configs table, which holds one row of settings per LocationID. Every
    /// command runs on the connection given to the constructor.
    /// </summary>
    public class ConfigDb : IDbUpdaterFull<WcfConfig>, IDbDeleteById
    {
        /// <summary>
        /// The connection is stored as given and is never opened, closed or disposed in this class.
        /// The caller must keep it usable for as long as this object is in use, and GetById passes
        /// it on to the getter it creates.
        /// </summary>
        private readonly DbConnection mDbConnection;

        /// <summary>
        /// Nothing is executed here; the connection is only kept for the commands built by later
        /// calls.
        /// </summary>
        public ConfigDb(DbConnection dbConnection)
        {
            this.mDbConnection = dbConnection;
        }

        /// <summary>
        /// DualAuditForce, AuditDrawerConfirm and AuditToolConfirm are written as literal 0
        /// whatever the config holds. The bulk Add and Update do the same, so all write paths stay
        /// consistent.
        /// </summary>
        public void Add(WcfConfig config)
        {
            // LocationID comes from config.LocationId rather than being generated, so the caller
            // chooses the key. The statement inserts one row per call.
            using (var command = DalFactory.GetDbCommand($@"INSERT INTO Configs
            (
                LocationID,
                LocalFileServerId,
                ArchiveImageOpenSaved,
                ArchiveImageCloseSaved,
                DualAuditForce,
                ReturnOthersToolPrompt,
                InactivityTimeoutSeconds,
                DrawerOpenTimeoutSeconds,
                CribSessionTimeoutSeconds,
                AdminSessionTimeoutSeconds,
                PortalSessionTimeoutSeconds,
                LockAtDrawerOpenTimeout,
                CompleteDrawerOpenForce,
                Language,
                WorkOrderEntryEnabled,
                VerifyRequires2ndBadge,
                AuditDrawerConfirm,
                AuditToolConfirm,
                ArchiveImageQuality,
                LogOutAlertWarning,
                AudioAlertLevel,
                RequireEmployeeSignature,
                IssuedToolLockOut,
                CompleteCribSessionOnBadgeScan,
                RequireKitLocationInspection,
                SuppressWorkLocationsPrompt,
                ToolCribNoAttendantSessions
            )
            VALUES
            (
                @locationId,
                @localFileServerId,
                @archiveImageOpenSaved,
                @archiveImageCloseSaved,
                0,
                @returnOthersToolPrompt,
                @inactivityTimeoutSeconds,
                @drawerOpenTimeoutSeconds,
                @cribSessionTimeoutSeconds,
                @adminSessionTimeoutSeconds,
                @portalSessionTimeoutSeconds,
                @lockAtDrawerOpenTimeout,
                @completeDrawerOpenForce,
                @language,
                @workOrderEntryEnabled,
                @verifyRequires2ndBadge,
                0,
                0,
                @archiveImageQuality,
                @logOutAlertWarning,
                @audioAlertLevel,
                @requireEmployeeSignature,
                @issuedToolLockOut,
                @completeCribSessionOnBadgeScan,
                @requireKitLocationInspection,
                @suppressWorkLocationsPrompt,
                @toolCribNoAttendantSessions
            );", mDbConnection))
            {
                // AddParams also adds parameters for the three fixed columns. They go unused
                // because those values are literals in the statement.
                AddParams(command, config);

                // By the time this runs, every placeholder in the INSERT text must have a matching
                // parameter from AddParams, or the statement fails here.
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Bulk loads the configs. Columns are added in the same order as the values passed to each
        /// row, and the bulk load may map by position, so the two lists must change together.
        /// </summary>
        public void Add(List<WcfConfig> configs)
        {
            // The DataTable lives only for this call, and the using block disposes it after the
            // bulk load whether BulkInsert returns or throws.
            using (DataTable dt = new DataTable())
            {
                // The column names match the Configs column names used in the INSERT and UPDATE
                // statements, so the table lines up with the target by name as well as by
                // position.
                dt.Columns.Add("LocationID", typeof(int));
                dt.Columns.Add("LocalFileServerId", typeof(int));
                dt.Columns.Add("ArchiveImageOpenSaved", typeof(bool));
                dt.Columns.Add("ArchiveImageCloseSaved", typeof(bool));
                dt.Columns.Add("DualAuditForce", typeof(bool));
                dt.Columns.Add("ReturnOthersToolPrompt", typeof(bool));
                dt.Columns.Add("InactivityTimeoutSeconds", typeof(int));
                dt.Columns.Add("DrawerOpenTimeoutSeconds", typeof(int));
                dt.Columns.Add("CribSessionTimeoutSeconds", typeof(int));
                dt.Columns.Add("AdminSessionTimeoutSeconds", typeof(int));
                dt.Columns.Add("PortalSessionTimeoutSeconds", typeof(int));
                dt.Columns.Add("LockAtDrawerOpenTimeout", typeof(bool));
                dt.Columns.Add("CompleteDrawerOpenForce", typeof(bool));
                // Language and AudioAlertLevel are cast with (int) in the row values below, and
                // the same casts are used in AddParams. Because of this, the bulk and single-row
                // paths write the same integer codes.
                dt.Columns.Add("Language", typeof(int));
                dt.Columns.Add("WorkOrderEntryEnabled", typeof(bool));
                dt.Columns.Add("VerifyRequires2ndBadge", typeof(bool));
                dt.Columns.Add("AuditDrawerConfirm", typeof(bool));
                dt.Columns.Add("AuditToolConfirm", typeof(bool));
                dt.Columns.Add("ArchiveImageQuality", typeof(int));
                dt.Columns.Add("LogOutAlertWarning", typeof(int));
                dt.Columns.Add("AudioAlertLevel", typeof(int));
                dt.Columns.Add("RequireEmployeeSignature", typeof(bool));
                dt.Columns.Add("IssuedToolLockOut", typeof(int));
                dt.Columns.Add("CompleteCribSessionOnBadgeScan", typeof(bool));
                dt.Columns.Add("RequireKitLocationInspection", typeof(bool));
                dt.Columns.Add("SuppressWorkLocationsPrompt", typeof(bool));
                dt.Columns.Add("ToolCribNoAttendantSessions", typeof(bool));

                // A null list throws here on Count before anything is written. An empty list still
                // reaches the bulk load, with zero rows.
                for (int i = 0; i < configs.Count; i++)
                {
                    // The three literal false values line up with DualAuditForce,
                    // AuditDrawerConfirm and AuditToolConfirm, matching the 0s in the single-row
                    // Add.
                    dt.Rows.Add(
                        configs[i].LocationId,
                        configs[i].LocalFileServerId,
                        configs[i].ArchiveImageOpenSaved,
                        configs[i].ArchiveImageCloseSaved,
                        false,
                        configs[i].ReturnOthersToolPrompt,
                        configs[i].InactivityTimeoutSeconds,
                        configs[i].DrawerOpenTimeoutSeconds,
                        configs[i].CribSessionTimeoutSeconds,
                        configs[i].AdminSessionTimeoutSeconds,
                        configs[i].PortalSessionTimeoutSeconds,
                        configs[i].LockAtDrawerOpenTimeout,
                        configs[i].CompleteDrawerOpenForce,
                        (int)configs[i].Language,
                        configs[i].WorkOrderEntryEnabled,
                        configs[i].VerifyRequires2ndBadge,
                        false,
                        false,
                        configs[i].ArchiveImageQuality,
                        configs[i].LogOutAlertWarning,
                        (int)configs[i].AudioAlertLevel,
                        configs[i].RequireEmployeeSignature,
                        configs[i].IssuedToolLockOut,
                        configs[i].CompleteCribSessionOnBadgeScan,
                        configs[i].RequireKitLocationInspection,
                        configs[i].SuppressWorkLocationsPrompt,
                        configs[i].ToolCribNoAttendantSessions);
                }

                // The table name is a literal, so this always targets Configs directly, unlike
                // BatteryDb, which also bulk loads into a temporary table before merging.
                DalFactory.BulkInsert(mDbConnection, "Configs", dt);
            }
        }

        /// <summary>
        /// LocationID identifies the row and is not changed. If no row exists for the location,
        /// nothing is updated and no row is inserted.
        /// </summary>
        public void Update(WcfConfig config)
        {
            // The SET list names every column except LocationID, which appears only in the WHERE
            // clause. A column added to the table but left out here keeps its old value when a
            // config is updated.
            using (var command = DalFactory.GetDbCommand(@"
            UPDATE Configs
            SET
                LocalFileServerId = @localFileServerId,
                ArchiveImageOpenSaved = @archiveImageOpenSaved,
                ArchiveImageCloseSaved = @archiveImageCloseSaved,
                DualAuditForce = 0,
                ReturnOthersToolPrompt = @returnOthersToolPrompt,
                InactivityTimeoutSeconds = @inactivityTimeoutSeconds,
                DrawerOpenTimeoutSeconds = @drawerOpenTimeoutSeconds,
                CribSessionTimeoutSeconds = @cribSessionTimeoutSeconds,
                AdminSessionTimeoutSeconds = @adminSessionTimeoutSeconds,
                PortalSessionTimeoutSeconds = @portalSessionTimeoutSeconds,
                LockAtDrawerOpenTimeout = @lockAtDrawerOpenTimeout,
                CompleteDrawerOpenForce = @completeDrawerOpenForce,
                Language = @language,
                WorkOrderEntryEnabled = @workOrderEntryEnabled,
                VerifyRequires2ndBadge = @verifyRequires2ndBadge,
                AuditDrawerConfirm = 0,
                AuditToolConfirm = 0,
                ArchiveImageQuality = @archiveImageQuality,
                LogOutAlertWarning = @logOutAlertWarning,
                AudioAlertLevel = @audioAlertLevel,
                RequireEmployeeSignature = @requireEmployeeSignature,
                IssuedToolLockOut = @issuedToolLockOut,
                CompleteCribSessionOnBadgeScan = @completeCribSessionOnBadgeScan,
                RequireKitLocationInspection = @requireKitLocationInspection,
                SuppressWorkLocationsPrompt = @suppressWorkLocationsPrompt,
                ToolCribNoAttendantSessions = @toolCribNoAttendantSessions
            WHERE Configs.LocationID = @locationId", mDbConnection))
            {
                // This is the same parameter set Add uses. In this statement @locationId appears
                // only in the WHERE clause, so it selects the row and is never written.
                AddParams(command, config);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Creates one parameter for each placeholder that the INSERT and UPDATE statements share,
        /// 24 in all. The three columns written as literal zeros have no parameter here.
        /// </summary>
        private void AddParams(DbCommand command, WcfConfig config)
        {
            // @locationId is the inserted key in Add and the row filter in Update, so the same
            // value plays both roles.
            command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, config.LocationId));
            // A null LocalFileServerId is stored as database NULL rather than passed as a C# null,
            // so the column has to allow NULL.
            command.Parameters.Add(DalFactory.GetDbParameter("@localFileServerId", SqlDbType.Int, config.LocalFileServerId ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@archiveImageOpenSaved", SqlDbType.Bit, config.ArchiveImageOpenSaved));
            command.Parameters.Add(DalFactory.GetDbParameter("@archiveImageCloseSaved", SqlDbType.Bit, config.ArchiveImageCloseSaved));
            command.Parameters.Add(DalFactory.GetDbParameter("@returnOthersToolPrompt", SqlDbType.Bit, config.ReturnOthersToolPrompt));
            command.Parameters.Add(DalFactory.GetDbParameter("@inactivityTimeoutSeconds", SqlDbType.Int, config.InactivityTimeoutSeconds));
            command.Parameters.Add(DalFactory.GetDbParameter("@drawerOpenTimeoutSeconds", SqlDbType.Int, config.DrawerOpenTimeoutSeconds));
            command.Parameters.Add(DalFactory.GetDbParameter("@cribSessionTimeoutSeconds", SqlDbType.Int, config.CribSessionTimeoutSeconds));
            command.Parameters.Add(DalFactory.GetDbParameter("@adminSessionTimeoutSeconds", SqlDbType.Int, config.AdminSessionTimeoutSeconds));
            command.Parameters.Add(DalFactory.GetDbParameter("@portalSessionTimeoutSeconds", SqlDbType.Int, config.PortalSessionTimeoutSeconds));
            command.Parameters.Add(DalFactory.GetDbParameter("@lockAtDrawerOpenTimeout", SqlDbType.Bit, config.LockAtDrawerOpenTimeout));
            command.Parameters.Add(DalFactory.GetDbParameter("@completeDrawerOpenForce", SqlDbType.Bit, config.CompleteDrawerOpenForce));
            // Values cast with (int) are stored as their integer codes. Changing the numbers
            // behind Language, AudioAlertLevel or IssuedToolLockOut would therefore change the
            // meaning of rows already stored.
            command.Parameters.Add(DalFactory.GetDbParameter("@language", SqlDbType.Int, (int)config.Language));
            command.Parameters.Add(DalFactory.GetDbParameter("@workOrderEntryEnabled", SqlDbType.Bit, config.WorkOrderEntryEnabled));
            command.Parameters.Add(DalFactory.GetDbParameter("@verifyRequires2ndBadge", SqlDbType.Bit, config.VerifyRequires2ndBadge));
            command.Parameters.Add(DalFactory.GetDbParameter("@archiveImageQuality", SqlDbType.Int, config.ArchiveImageQuality));
            command.Parameters.Add(DalFactory.GetDbParameter("@logOutAlertWarning", SqlDbType.Int, config.LogOutAlertWarning));
            command.Parameters.Add(DalFactory.GetDbParameter("@audioAlertLevel", SqlDbType.Int, (int)config.AudioAlertLevel));
            command.Parameters.Add(DalFactory.GetDbParameter("@requireEmployeeSignature", SqlDbType.Bit, config.RequireEmployeeSignature));
            command.Parameters.Add(DalFactory.GetDbParameter("@issuedToolLockOut", SqlDbType.Int, (int)config.IssuedToolLockOut));
            command.Parameters.Add(DalFactory.GetDbParameter("@completeCribSessionOnBadgeScan", SqlDbType.Bit, config.CompleteCribSessionOnBadgeScan));
            command.Parameters.Add(DalFactory.GetDbParameter("@requireKitLocationInspection", SqlDbType.Bit, config.RequireKitLocationInspection));
            command.Parameters.Add(DalFactory.GetDbParameter("@suppressWorkLocationsPrompt", SqlDbType.Bit, config.SuppressWorkLocationsPrompt));
            command.Parameters.Add(DalFactory.GetDbParameter("@toolCribNoAttendantSessions", SqlDbType.Bit, config.ToolCribNoAttendantSessions));
        }

        /// <summary>
        /// The location's own configuration, or null when it has none (it then inherits one).
        /// </summary>
        public WcfConfig GetById(int locationId)
        {
            // A new getter is built on each call, on the shared connection, so no lookup state is
            // kept between calls.
            return new ToolControlDatabase.Getters.WcfConfigGetter(mDbConnection).GetByPrimaryKey(locationId);
        }

        /// <summary>
        /// Deletes the settings row for one location, and does nothing if that location has none.
        /// </summary>
        public void Delete(int locationId)
        {
            // Matches on LocationID alone, the same key Update filters on. The id is bound as a
            // parameter rather than written into the SQL text.
            using (var command = DalFactory.GetDbCommand(@"DELETE FROM Configs WHERE Configs.LocationID = @locationId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));

                command.ExecuteNonQuery();
            }
        }
    }
}
