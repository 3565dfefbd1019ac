/*
 * Prepares a device's local database for a join with a service. It renumbers locally held default
 * tools, master tools and tools, and hands issued tools to the joining employee. It also makes
 * sure the joining employee row exists, wipes tables before a sync, and moves locations, the
 * device and its inventory tool to new ids. Every method runs its SQL, directly through DalFactory
 * or through the *Db helper classes, on the open DbConnection the caller passes in, and none of
 * them opens a transaction itself. DeviceRemap builds on LocationRemap, calling it once or twice,
 * and ClearTablesBeforeSync branches to either a merge or a restore cleanup.
 */
#region "Usings"

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Common;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

#endregion

namespace ToolControlDevice.ServiceInterface
{
    /// <summary>
    /// Holds no state of its own: each method builds the Db helpers it needs from the connection it
    /// is given, so calls share nothing except the rows they write.
    /// </summary>
    public class DevicePreServiceJoinPrepper
    {
        /// <summary>
        /// The order matters: tools are first realigned with their default tools, then default
        /// tools and master tools are renumbered, then down-shift tools are remapped, and issued
        /// tools are reassigned last.
        /// </summary>
        public void SyncPrep(DbConnection dbConnection, int employeeId, int deviceLocationId, ToolControlSystem.Interfaces.IUserDefinedFieldCacheProvider udfCache)
        {
            // Copies each tool's MasterToolID from the MasterIdDefault of its default tool, so the
            // remaps below start from tools that agree with DefaultTools; a tool whose
            // DefaultToolID matches no row gets NULL, because the scalar subquery returns nothing.
            using (var command = DalFactory.GetDbCommand(
                @"Update tools SET MasterToolID = (SELECT MasterIdDefault FROM DefaultTools WHERE ID = tools.DefaultToolID)", dbConnection))
                command.ExecuteNonQuery();

            // One remap helper serves both loops below and is bound to the device location and the
            // user-defined field cache.
            DevicePartNumberSyncDb devicePartNumberSyncRemapDb = new DevicePartNumberSyncDb(dbConnection, deviceLocationId, udfCache);
            DefaultToolDb defaultToolDb = new DefaultToolDb(dbConnection, false);
            MasterToolDb masterToolDb = new MasterToolDb(dbConnection, false);
            // Only default tools that the helper reports as assigned and non-local are renumbered
            // here.
            List<WcfDefaultTool> assignedDefaultToolList = defaultToolDb.GetListOfAssignedNonLocal();
            foreach (WcfDefaultTool item in assignedDefaultToolList)
            {
                WcfMasterTool masterTool = masterToolDb.GetById(item.MasterIdDefault);
                // A master id of 100000 or more is swapped for the next available local id; this
                // changes only the in-memory object, which then becomes both the new default
                // tool's master reference and the master update sent to the remap. An id below
                // 100000 is kept as it is.
                if (masterTool.Id >= 100000)
                    masterTool.Id = masterToolDb.GetNextAvailableLocalId();
                // Pairs the existing default tool with a replacement that has a fresh local id but
                // the same part number, description and issue behaviour, and that points at
                // masterTool.Id. Empty arrays rather than nulls mean the master update carries no
                // maintenances, certifications or kit template rows.
                WcfDevicePartNumberSyncInfo syncInfo = new WcfDevicePartNumberSyncInfo
                {
                    DeviceDefaultTool = item,
                    ServiceDefaultTool =
                        new WcfDefaultTool(defaultToolDb.GetNextAvailableLocalId(), item.PartNumber, item.Description, masterTool.Id, item.IssueBehavior),
                    MasterToolUpdate = new WcfMasterToolUpdate(masterTool) { MasterMaintenances = new WcfMasterMaintenance[0], Certifications = new int[0], KitTemplate = new WcfMasterToolParentChild[0] }
                };

                // GetNextAvailableLocalId is called again on every pass, so two tools in this loop
                // can only get different ids if each remap has written its rows before the next
                // call.
                devicePartNumberSyncRemapDb.RemapDevicePartNumber(syncInfo);
            }

            // Read only after the default-tool loop has finished, so this list reflects the rows
            // that loop wrote.
            List<WcfMasterTool> assignedMasterToolList = masterToolDb.GetListOfAssignedNonLocal();
            foreach (WcfMasterTool item in assignedMasterToolList)
            {
                // The old id is kept so the remap can find the rows that still refer to it,
                // because item.Id is overwritten with a new local id on the next line.
                int oldMasterId = item.Id;
                item.Id = masterToolDb.GetNextAvailableLocalId();
                WcfMasterToolUpdate update = new WcfMasterToolUpdate(item) { MasterMaintenances = new WcfMasterMaintenance[0], Certifications = new int[0], KitTemplate = new WcfMasterToolParentChild[0] }; 
                devicePartNumberSyncRemapDb.RemapMasterTool(oldMasterId, update);
            }

            // The tool-sync helper is bound to the joining employee id, the same id the issued
            // tools are given below.
            DeviceToolSyncDb deviceToolSync = new DeviceToolSyncDb(dbConnection, employeeId, udfCache);
            // Copying the result into a List reads every entry before the first RemapTool call
            // runs.
            List<WcfToolUpdate> syncInfoForDevice = new List<WcfToolUpdate>(deviceToolSync.GetDownShiftSyncInfoForDevice());
            foreach (WcfToolUpdate shiftTool in syncInfoForDevice)
                deviceToolSync.RemapTool(shiftTool);

            //Find any tools that are issued, set them to joining emp id, and remove location + generic references
            using (var command = DalFactory.GetDbCommand(
                @"Update IssuedTools SET
                EmployeeID = @newEmployeeId,
                LocationID = NULL,
                GenericID = NULL,
                WorkOrder = NULL", dbConnection))
            {
                // The UPDATE has no WHERE clause, so every IssuedTools row goes to this employee
                // and loses its location, generic and work order.
                command.Parameters.Add(DalFactory.GetDbParameter("@newEmployeeId", SqlDbType.Int, employeeId));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts or overwrites the joining employee with placeholder names ("Temporary") and with
        /// the device location as home location, so the employee row exists whether or not it was
        /// there before.
        /// </summary>
        public void JoiningEmployeeOverwrite(DbConnection dbConnection, int joiningEmployeeId, int deviceLocationId)
        {
            WcfEmployee joiningEmployee = new WcfEmployee {Id = joiningEmployeeId, LastName = "Temporary", HomeLocationId = deviceLocationId, DisplayName = "Temporary"};

            EmployeeDb employeesTableDb = new EmployeeDb(dbConnection, false);

            // Whether the row exists is decided only by GetById returning null or not.
            bool employeeExists = employeesTableDb.GetById(joiningEmployeeId) != null;
            if (!employeeExists)
                employeesTableDb.Add(joiningEmployee);
            else
                employeesTableDb.Update(joiningEmployee);
        }

        /// <summary>
        /// Deletes link tables before the tables they point at, then branches on merging, and only
        /// then removes Verifications, Units and the other tables that the branch-specific tables
        /// may still reference.
        /// </summary>
        public void ClearTablesBeforeSync(DbConnection dbConnection, int joiningEmployeeId, string deviceSerialNumber, int deviceLocationId, bool merging)
        {
            //Delete all child tables first, to remove any foreign key contraints
            using (var command = DalFactory.GetDbCommand("DELETE FROM AuditTypes_Locations", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM AuditTypes_MaintenanceTypes", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM AuditTypes_StatusTypes", dbConnection))
                command.ExecuteNonQuery();

            // AuditTypes goes only after its three link tables above are empty.
            using (var command = DalFactory.GetDbCommand("DELETE FROM AuditTypes", dbConnection))
                command.ExecuteNonQuery();
                    
            using (var command = DalFactory.GetDbCommand("DELETE FROM MasterToolsParentChild", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM PendingUpdates", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM EventLog", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM Employees_Locations_Profiles", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM Groups_Locations_Profiles", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM Employees_Groups", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM EmployeeCertifications", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM LocationsContacts", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM LocationTemplates_Generics", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM MasterTools_Certifications", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM ProfilesGranting", dbConnection))
                command.ExecuteNonQuery();

            // Profiles goes after ProfilesGranting and the two *_Locations_Profiles tables that
            // name profiles.
            using (var command = DalFactory.GetDbCommand("DELETE FROM Profiles", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM Badges", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM ToolMaintenance", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM MasterMaintenance", dbConnection))
                command.ExecuteNonQuery();

            // MaintenanceTypes goes after ToolMaintenance, MasterMaintenance and
            // AuditTypes_MaintenanceTypes.
            using (var command = DalFactory.GetDbCommand("DELETE FROM MaintenanceTypes", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM LocationGenerics", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM Notifications", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM ScheduledReports", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM Reports", dbConnection))
                command.ExecuteNonQuery();

            // Groups goes after Employees_Groups and Groups_Locations_Profiles.
            using (var command = DalFactory.GetDbCommand("DELETE FROM Groups", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM ToolStatus", dbConnection))
                command.ExecuteNonQuery();

            // StatusTypes goes after ToolStatus and AuditTypes_StatusTypes.
            using (var command = DalFactory.GetDbCommand("DELETE FROM StatusTypes", dbConnection))
                command.ExecuteNonQuery();

            // Certifications goes after EmployeeCertifications and MasterTools_Certifications.
            using (var command = DalFactory.GetDbCommand("DELETE FROM Certifications", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM Configs", dbConnection))
                command.ExecuteNonQuery();


            // When merging, the joining employee, this device and the tools at its location are
            // kept. Otherwise employees, devices, tools, locations and their dependants are all
            // deleted.
            if (merging)
                ClearTablesMerge(dbConnection, joiningEmployeeId, deviceSerialNumber, deviceLocationId);
            else
                ClearTablesRestore(dbConnection);



            // This runs after the branch because both paths have by now dropped MasterTools' unit
            // and verify references, merging by nulling them and restoring by deleting
            // MasterTools, which lets Verifications and Units go.
            using (var command = DalFactory.GetDbCommand("DELETE FROM Verifications", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM Units", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM LocationTemplates", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM LocalFileServers", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM CustomText", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM FileTransferRequests", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM Shifts", dbConnection))
                command.ExecuteNonQuery();
        }

        /// <summary>
        /// Trims the database down to the joining employee, this device and its location subtree.
        /// It removes default and master tools at or above the same 100000 threshold that SyncPrep
        /// renumbers, and it uses LocationsClosure as a filter before emptying it.
        /// </summary>
        private void ClearTablesMerge(DbConnection dbConnection, int joiningEmployeeId, string deviceSerialNumber, int deviceLocationId)
        {
            //remove all employees not the joining employee
            using (var command = DalFactory.GetDbCommand("DELETE FROM Employees WHERE ID <> @joiningEmployeeId", dbConnection))
            {
                // Every employee except the joining one is deleted; if the joining id has no row,
                // the Employees table ends up empty.
                command.Parameters.Add(DalFactory.GetDbParameter("@joiningEmployeeId", SqlDbType.Int, joiningEmployeeId));
                command.ExecuteNonQuery();
            }

            //closures
            using (var command = DalFactory.GetDbCommand(
                @"DELETE FROM LocationsClosure
                WHERE Descendant NOT IN(SELECT Descendant FROM LocationsClosure WHERE Ancestor = @deviceLocationId)
                OR Ancestor NOT IN(SELECT Descendant FROM LocationsCLosure WHERE Ancestor = @deviceLocationId)", dbConnection))
            {
                // Keeps only closure rows whose ancestor and descendant both lie under the device
                // location. For example, in a tree 1→5→9 with the device at 5, row (1,5) is
                // deleted because 1 is not a descendant of 5, while (5,9) and (5,5) stay.
                command.Parameters.Add(DalFactory.GetDbParameter("@deviceLocationId", SqlDbType.Int, deviceLocationId));
                command.ExecuteNonQuery();
            }

            //Other Devices
            using (var command = DalFactory.GetDbCommand("DELETE FROM Devices WHERE SerialNumber <> @deviceSerialNumber", dbConnection))
            {
                // Rows whose SerialNumber is NULL survive, since `<>` against NULL is never true
                // in SQL.
                command.Parameters.Add(DalFactory.GetDbParameter("@deviceSerialNumber", SqlDbType.NChar, deviceSerialNumber));
                command.ExecuteNonQuery();
            }

            //Tags (keep only the tags attached to tools)
            using (var command = DalFactory.GetDbCommand("DELETE FROM Tags WHERE ToolID IS NULL", dbConnection))
                command.ExecuteNonQuery();

            //Clear the unit references for master+default tables, reset after the sync
            using (var command = DalFactory.GetDbCommand("UPDATE MasterTools SET IssueUnit = NULL, ReturnVerify = NULL, IssueVerify = NULL", dbConnection))
                command.ExecuteNonQuery();

            //remove all default tools with local ids
            using (var command = DalFactory.GetDbCommand(string.Format("DELETE FROM DefaultTools WHERE ID >= {0}", 100000), dbConnection))
                command.ExecuteNonQuery();

            //remove all master tools with local ids
            using (var command = DalFactory.GetDbCommand(string.Format("DELETE FROM MasterTools  WHERE ID >= {0}", 100000), dbConnection))
                command.ExecuteNonQuery();

            //Tools
            using (var command = DalFactory.GetDbCommand("DELETE FROM Tools WHERE DeviceLocationID <> @deviceLocationId", dbConnection))
            {
                // Tools whose DeviceLocationID is NULL are kept, because `<>` with NULL does not
                // match; only tools tied to another device location are removed.
                command.Parameters.Add(DalFactory.GetDbParameter("@deviceLocationId", SqlDbType.Int, deviceLocationId));
                // The location cleanup below relies on the pruned closure, so the closure delete
                // above must run first.
                command.ExecuteNonQuery();

            }

            //locations which are not the device's locations or of it's inventory locations 
            using (var command = DalFactory.GetDbCommand(
                @"DELETE FROM Locations WHERE ID NOT IN (SELECT Ancestor FROM LocationsClosure WHERE Depth = 0)", dbConnection))
                command.ExecuteNonQuery();

            // The closure table is emptied only after the Locations filter above has read it;
            // LocationRemap and a later sync depend on nothing left in it here.
            using (var command = DalFactory.GetDbCommand(@"DELETE FROM LocationsClosure", dbConnection))
                command.ExecuteNonQuery();
        }


        /// <summary>
        /// Deletes dependants before their parents: Tags, Devices and ToolsParentChild before
        /// Tools, PocketSignatures before Pockets, DefaultTools before MasterTools, and
        /// LocationsClosure before Locations.
        /// </summary>
        private void ClearTablesRestore(DbConnection dbConnection)
        {
            //tables we don't want to transfer on a restore
            using (var command = DalFactory.GetDbCommand("DELETE FROM IssuedTools", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM Tags", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM Devices", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM ToolsParentChild", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM Tools", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM Pallets", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM PocketSignatures", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM Pockets", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM ROIs", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM DefaultTools", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM MasterTools", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM Employees", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM LocationsClosure", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM Batteries", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM Locations", dbConnection))
                command.ExecuteNonQuery();

            using (var command = DalFactory.GetDbCommand("DELETE FROM DrawerData", dbConnection))
                command.ExecuteNonQuery();
        }

        /// <summary>
        /// Moves a location to a new id by adding a copy under that id, pointing every reference at
        /// the copy, rebuilding the tree entries, and deleting the old row last. The old id must
        /// exist and the new one must be free.
        /// </summary>
        public void LocationRemap(DbConnection dbConnection, int oldLocationId, int newLocationId)
        {
            // The request is logged before the equality check, so ignored no-op requests appear in
            // the log too.
            Log.Write(string.Format("Remapping location from {0} to {1}", oldLocationId, newLocationId));

            LocationDb locationDb = new LocationDb(dbConnection, false);

            if (oldLocationId == newLocationId)
            {
                Log.Write(string.Format("Ignoring remap request with identical old and new location ids of {0}", oldLocationId));
                return;
            }
            //make sure the current location exists
            WcfLocation oldLocation = locationDb.GetById(oldLocationId);
            if (oldLocation == null)
            {
                Common.Log.Write(Log.Type.Error, string.Format("Requested remap oldLocationId {0} did not exist", oldLocationId));
                // A plain Exception with no message is thrown; the detail is only in the log entry
                // written just before it.
                throw new Exception();
            }
            WcfLocation inUseLocation = locationDb.GetById(newLocationId);
            if (inUseLocation != null)
            {
                Log.Write("Requested new location id already exists, must remap it prior to completing remap");
                // Callers that want to take an occupied id must first move its occupant, which is
                // what DeviceRemap does with a free id.
                throw new Exception();
            }
            // CustomerID is cleared on the old row before the copy is added; the oldLocation
            // object read earlier is not changed by this statement.
            using (var command = DalFactory.GetDbCommand("Update Locations SET CustomerID = NULL WHERE ID = @oldLocationId", dbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
                command.ExecuteNonQuery();
            }
            // Adding the copy under the new id first gives the repointing statements below a valid
            // target before the old row disappears.
            oldLocation.Id = newLocationId;
            locationDb.Add(oldLocation);

            //now that there are no conflicts, we can remap all tables that we can
            DeviceDb deviceDb = new DeviceDb(dbConnection);
            // Only a device whose inventory location is the old id moves along, and its tools,
            // pockets and pallets are repointed only in that case.
            WcfDevice device = deviceDb.GetByLocationId(oldLocationId);
            if (device != null)
            {
                device.InventoryLocationId = newLocationId;
                deviceDb.Update(device);

                using (var command = DalFactory.GetDbCommand("Update Tools SET DeviceLocationID = @newLocationId WHERE DeviceLocationID = @oldLocationId", dbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
                    command.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
                    command.ExecuteNonQuery();
                }

                using (var command = DalFactory.GetDbCommand("Update Pockets SET LocationID = @newLocationId WHERE LocationID = @oldLocationId", dbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
                    command.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
                    command.ExecuteNonQuery();
                }

                using (var command = DalFactory.GetDbCommand("Update Pallets SET LocationID = @newLocationId WHERE LocationID = @oldLocationId", dbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
                    command.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
                    command.ExecuteNonQuery();
                }

            }

            ConfigDb configDb = new ConfigDb(dbConnection);
            // The config is keyed by location id, so it is deleted and added again under the new
            // id rather than updated in place.
            WcfConfig config = configDb.GetById(oldLocationId);
            if (config != null)
            {
                configDb.Delete(oldLocationId);
                config.LocationId = newLocationId;
                configDb.Add(config);
            }

            // These repoints run whether or not a device was found, and a table with no matching
            // rows is simply left unchanged.
            using (var command = DalFactory.GetDbCommand(@"Update IssuedTools SET LocationID = @newLocationId WHERE LocationID = @oldLocationId", dbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
                command.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
                command.ExecuteNonQuery();
            }
            using (var command = DalFactory.GetDbCommand(@"Update Tools SET HomeLocationID = @newLocationId WHERE HomeLocationID = @oldLocationId", dbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
                command.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
                command.ExecuteNonQuery();
            }
            using (var command = DalFactory.GetDbCommand(@"Update Employees SET HomeLocationID = @newLocationId WHERE HomeLocationID = @oldLocationId", dbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
                command.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
                command.ExecuteNonQuery();
            }
            using (var command = DalFactory.GetDbCommand(@"Update LocationsContacts SET LocationID = @newLocationId WHERE LocationID = @oldLocationId", dbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
                command.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
                command.ExecuteNonQuery();
            }
            using (var command = DalFactory.GetDbCommand(@"Update Batteries SET LocationID = @newLocationId WHERE LocationID = @oldLocationId", dbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
                command.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
                command.ExecuteNonQuery();
            }
            using (var command = DalFactory.GetDbCommand(@"Update PendingUpdates SET LocationID = @newLocationId WHERE LocationID = @oldLocationId", dbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
                command.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
                command.ExecuteNonQuery();
            }

            //Clear event logs and profile strings to avoid any potential mismatched entries, will get rebuilt on sync anyway
            using (var command = DalFactory.GetDbCommand("DELETE FROM Employees_Locations_Profiles", dbConnection))
                command.ExecuteNonQuery();

            // Both tables are emptied rather than remapped, in keeping with the comment above.
            using (var command = DalFactory.GetDbCommand("DELETE FROM EventLog", dbConnection))
                command.ExecuteNonQuery();


            //remap the location, then remove the parent
            (new LocationTreeDb(dbConnection)).RemapSubTree(oldLocationId, newLocationId);

            // The old row is deleted last, once nothing above still refers to its id and the
            // subtree has been moved.
            using (var command = DalFactory.GetDbCommand(@"DELETE FROM Locations WHERE ID = @oldLocationId", dbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
                command.ExecuteNonQuery();
            }


        }

        /// <summary>
        /// Renames the device when a new, different serial number is given, moves its inventory
        /// location to newLocationId, renumbers its inventory tool to newToolId, and clears
        /// CustomerId on the final location.
        /// </summary>
        public void DeviceRemap(DbConnection dbConnection, string deviceSerialNumber, int newLocationId, int newToolId, string newDeviceSerialNumber, int employeeId, ToolControlSystem.Interfaces.IUserDefinedFieldCacheProvider udfCache)
        {
            DeviceDb deviceDb = new DeviceDb(dbConnection);
            LocationDb locationDb = new LocationDb(dbConnection, false);

            WcfDevice device = deviceDb.GetById(deviceSerialNumber);
            // An unknown serial number is logged and the method returns without changing anything.
            if (device == null)
            {
                Log.Write(Log.Type.Error, "No device entry found for provided serial number " + deviceSerialNumber + ".");
                return;
            }

            if (newDeviceSerialNumber != null)
            {
                //replace the device entry with one under the new serial number
                if (!string.Equals(newDeviceSerialNumber, device.SerialNumber))
                {
                    // Every Devices row is deleted, not only this device's, before the same object
                    // is added back under the new serial number.
                    using (var command = DalFactory.GetDbCommand("DELETE FROM Devices", dbConnection))
                        command.ExecuteNonQuery();

                    device.SerialNumber = newDeviceSerialNumber;
                    deviceDb.Add(device);
                    DeviceParametersDb deviceParameterTableDb = new DeviceParametersDb(dbConnection);
                    // The new serial number is also written to the device parameters, and the
                    // inventory location is renamed to it with its CustomerId cleared.
                    deviceParameterTableDb.UpdateSingleParameter(ParameterNamesDevice.SerialNumber, newDeviceSerialNumber, null, null, null, null, false);
                    WcfLocation location = locationDb.GetById(device.InventoryLocationId);
                    location.Name = newDeviceSerialNumber;
                    location.CustomerId = null;
                    locationDb.Update(location);
                }
            }


            //remap the location, or if it's the same location, do nothing
            if (device.InventoryLocationId == newLocationId)
                Common.Log.Write("Device location id already matches new location id, no remap required");
            else
            {
                //the location mapping step will handle removing the old location
                if (locationDb.GetById(newLocationId) != null)
                {
                    // If the target id is taken, its occupant is moved to a free id first, so that
                    // the second LocationRemap passes its "new id already exists" check. For
                    // example, with the device at 12 and 40 occupied, 40 moves to the free id,
                    // then 12 moves to 40.
                    int freeId = locationDb.GetNextAvailableId();
                    LocationRemap(dbConnection, newLocationId, freeId);
                }
                // This call also updates the Devices row's InventoryLocationId, because the device
                // is still found by its old location id.
                LocationRemap(dbConnection, device.InventoryLocationId, newLocationId);
            }

            //remap the inventory tool for the device
            ToolsDb toolDb = new ToolsDb(dbConnection, false);

            // The device is read again because LocationRemap updated its row in the database while
            // the local device object still holds the old location. ToolId.Value throws if the
            // device has no tool id.
            WcfDevice updateDevice = deviceDb.GetById(device.SerialNumber);
            WcfTool inventoryTool = toolDb.GetById(updateDevice.ToolId.Value);
            // The home location is saved under the tool's current id first. Because Tool is the
            // same object as inventoryTool, the next lines also change inventoryTool.ID, while
            // ToolID keeps the old id so that RemapTool can find the existing row.
            inventoryTool.HomeLocationID = newLocationId;
            toolDb.Update(inventoryTool);
            WcfToolUpdate toolUpdate = new WcfToolUpdate {ToolID = inventoryTool.ID, Tool = inventoryTool};
            toolUpdate.Tool.ID = newToolId;
            DeviceToolSyncDb deviceToolSync = new DeviceToolSyncDb(dbConnection, employeeId, udfCache);
            deviceToolSync.RemapTool(toolUpdate);

            //Update the location entry
            WcfLocation remapLocation = locationDb.GetById(newLocationId);
            remapLocation.CustomerId = null;
            locationDb.Update(remapLocation);
        }

        /// <summary>
        /// Points the device's inventory tool at the parent of the device's inventory location. It
        /// needs a device at deviceLocationId with a tool id, and a location that has a parent, or
        /// the lookups below throw.
        /// </summary>
        public void DeviceToolFixupPostJoin(DbConnection dbConnection, int deviceLocationId)
        {
            WcfDevice device = (new DeviceDb(dbConnection)).GetByLocationId(deviceLocationId);

            ToolsDb toolDb = new ToolsDb(dbConnection, false);
            WcfTool inventoryTool = toolDb.GetById(device.ToolId.Value);


            LocationDb locationDb = new LocationDb(dbConnection, false);

            //get the location's parent
            WcfLocation parent = locationDb.GetParentLocation(device.InventoryLocationId);

            //set the tool location to match
            inventoryTool.HomeLocationID = parent.Id;
            // Only HomeLocationID is changed here; the tool keeps its id, and the device row is
            // not touched.
            toolDb.Update(inventoryTool);

        }
    }
}
