/*
 * Downloads table data from a file-stream service and writes it into a local database connection,
 * and also offers single downloads of items or lists on demand. SyncWithService runs a fixed chain
 * of per-table steps. Each step raises a localized status message, fetches a binary-formatted
 * stream through DeserializeStreamRequest, and passes the list to a database updater, either item
 * by item or in one bulk call. A shared StringBuilder and Stopwatch record each step's timings,
 * and the text goes to the log when the chain ends or fails. Deserialization goes through a binder
 * that admits only listed framework types, core generic collections and types from assemblies
 * outside the global assembly cache.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Common;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlDatabase.UserDefinedFields;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.ServiceInterface
{
    public class DbSyncer
    {
        /// <summary>
        /// Maps the only item types that StreamItem and StreamItems accept to the stream request
        /// type sent for them. GetDataType looks types up here, so supporting another keyed type
        /// means adding an entry. The map is built lazily on the first lookup and shared by all
        /// instances.
        /// </summary>
        private static readonly Lazy<Dictionary<Type, DbStreamDataTypes>> mDataTypesSupportingPrimaryKeyDict = new Lazy<Dictionary<Type, DbStreamDataTypes>>(() => new Dictionary<Type, DbStreamDataTypes>
        {
            { typeof(WcfPersonalTool), DbStreamDataTypes.WcfPersonalTool },
            { typeof(WcfToolDisplay), DbStreamDataTypes.WcfToolDisplay },
            { typeof(WcfToolProcessHistory), DbStreamDataTypes.WcfToolProcessHistory }
        });

        protected readonly bool mUseServiceDb;
        /// <summary>
        /// One formatter is reused for every download. Its binder decides which types the stream
        /// may contain, and any other type makes Deserialize throw SerializationException partway
        /// through the stream.
        /// </summary>
        private readonly BinaryFormatter mFormatter = new BinaryFormatter { Binder = new StreamTypeBinder() };
        /// <summary>
        /// Collects a running text record of each step and its timings. SyncWithService writes it
        /// to the log but does not clear it, so text appended by earlier calls on the same instance
        /// is written again unless something else clears it.
        /// </summary>
        protected StringBuilder mLog = new StringBuilder();
        /// <summary>
        /// Shared by every timed section, and each section restarts it. The figures are therefore
        /// meaningful only while steps run one after another.
        /// </summary>
        private readonly Stopwatch mStopWatch = new Stopwatch();

        /// <summary>
        /// SyncWithService sets this, and it is replaced with mInfo.StreamInterface whenever one of
        /// the public download methods runs. DeserializeStreamRequest uses whatever it holds at the
        /// moment of the call.
        /// </summary>
        private IFileStreamService mService;
        protected DbConnection mDbConnection;
        protected IDisplayManagerInfo mInfo;

        /// <summary>
        /// mInfo supplies three things: the stream interface for the public download methods, the
        /// user-defined-field cache, and the GUI type that decides whether MasterToolsDataSync
        /// runs.
        /// </summary>
        public DbSyncer(IDisplayManagerInfo info)
        {
            mInfo = info;
        }


        /// <summary>
        /// Raised synchronously with the prefixed text before most steps, so handlers run on the
        /// thread that called SyncWithService and delay the next step until they return.
        /// </summary>
        public event Action<string> StatusUpdated;

        /// <summary>
        /// Runs the whole download in a fixed order: custom text and user-defined fields first,
        /// then lookup tables, locations and groups, then tools, employees and their relations,
        /// then audit types, and last the virtual steps a derived class may fill. A later step may
        /// rely on data or columns written earlier, so reordering calls needs care. The service and
        /// connection are kept in fields that every step reads.
        /// </summary>
        public void SyncWithService(IFileStreamService service, DbConnection dbConnection)
        {
            mService = service;
            mDbConnection = dbConnection;
            try
            {
                CustomTextSync();
                // User-defined field rows are written here before UpdateUserDefinedColumns reads
                // them back to add the matching columns. Both run before MasterToolsSync, whose
                // updater receives the field cache.
                UserDefinedFieldsSync();
                UpdateUserDefinedColumns(); // Add columns to User Defined Field tables
                LocalFileServersSync();
                LocationGenericsSync();
                LocationTemplatesSync();
                LocationTemplatesGenericsSync();
                ProfilesSync();
                ProfilesGrantingSync();
                ShiftsSync();

                MaintenanceTypesSync();
                StatusTypesSync();
                CertificationsSync();
                UnitsSync();
                VerificationsSync();
                LocationsSync();
                ConfigurationsSync();
                GroupsSync();
                LocationsTreeSync();
                LocationsFavoritesSync();

                MasterToolsSync();
                MasterToolsDataSync();
                MasterToolParentChildsSync();
                DefaultToolsSync();
                MasterMaintenancesSync();
                EmployeesSync();
                BatteriesSync();
                ROIsSync();
                PocketsSync(); // Must be before PocketSignaturesSync()
                PocketSignaturesSync();
                DrawerDataSync();
                PalletsSync();
                ToolsSync();
                ToolParentChildsSync();
                ToolStatusSync();
                IssuedToolsSync();
                NotificationsSync();
                ReportsSync();
                ScheduledReportsSync();
                ToolMaintenancesSync();
                ServiceParametersSync();
                DevicesSync();

                // These relation steps run only after all of the employee, location, group and
                // profile steps above have finished.
                EmployeeLocationProfilesSync();
                EmployeesGroupsSync();
                EmployeeLocationContactsSync();
                GroupsLocationsProfilesSync();

                AuditTypesSync();
                AuditTypesLocationsSync();
                AuditTypesMaintenanceTypesSync();
                AuditTypesStatusTypesSync();
                DeviceParameterSync();
                CustomizationSync();
                CompartmentsSync();

                // After all syncs with UDF types - sync the cache so that altering UDFs during a synchronization (ex. change UDF Text to UDF Pick List) and then using the employee/tool screen won't use the old value
                var infoUserDefinedFieldCache = mInfo.UserDefinedFieldCache;
                // With no cache attached this refresh is skipped, and the steps above run the same
                // either way.
                infoUserDefinedFieldCache?.RefreshCache(mDbConnection);
            }
            catch (Exception ex)
            {
                // On failure the partial log is written first, so it shows which step was running
                // and its timings so far. The exception is then rethrown unchanged, and every step
                // after the failing one is skipped.
                Log.Write(mLog.ToString());
                Log.Write(ex);
                throw;
            }

            Log.Write(mLog.ToString());
        }

        protected void SynchronizationStatusUpdated(string update)
        {
            // Every message gets the localized Synchronization prefix, a colon and the step's
            // label; for example, UnitsSync yields the prefix followed by the units label. Nothing
            // happens when no handler is attached.
            StatusUpdated?.Invoke($"{GUIStrings.Synchronization}: {update}");
        }

        /// <summary>
        /// Overload for requests that carry more than a type and key, such as the event,
        /// quantity-monitor or customization filters built by the public methods below.
        /// </summary>
        private T StreamDbItems<T>(WcfDbStreamRequest request, ConditionLocations location)
        {
            return StreamDbItems<T>(() => DeserializeStreamRequest(request), location);
        }

        /// <summary>
        /// Overload for requests made of a type and an optional key. The key stays null for
        /// whole-table downloads.
        /// </summary>
        private T StreamDbItems<T>(DbStreamDataTypes requestType, ConditionLocations location, int? dataKey = null)
        {
            return StreamDbItems<T>(() => DeserializeStreamRequest(requestType, dataKey), location);
        }

        /// <summary>
        /// Shared path of the public download methods. It takes the interface from mInfo on each
        /// call, which also replaces the service stored by SyncWithService. When no interface is
        /// available, it throws NoServiceConnection before any request is sent. The object is cast
        /// to T, so a stream of another type throws InvalidCastException, while a null result comes
        /// back as null for reference types.
        /// </summary>
        private T StreamDbItems<T>(Func<object> streamFunc, ConditionLocations location)
        {
            mService = mInfo.StreamInterface;

            if (mService == null)
            {
                // The condition carries the caller's location, so each public method reports a
                // failure under its own ConditionLocations value.
                throw new ToolControlException(
                    new ConditionInfo(ConditionCodes.NoServiceConnection, location, GUIStrings.ServiceConnectionRequired));
            }

            object data = streamFunc.Invoke();

            return (T)data;
        }

        private DbStreamDataTypes GetDataType<T_ITEM>()
        {
            // Any type missing from the map throws NotImplementedException. StreamItem does not
            // catch it, because it is not a ToolControlException.
            if (!mDataTypesSupportingPrimaryKeyDict.Value.TryGetValue(typeof(T_ITEM), out DbStreamDataTypes dataType))
            {
                throw new NotImplementedException($"Item type {typeof(T_ITEM)} is not implemented");
            }

            return dataType;
        }

        /// <summary>
        /// Downloads one keyed item: StreamItem&lt;WcfToolDisplay&gt;(42) sends a request with type
        /// WcfToolDisplay and key 42. A ServiceNotReady condition yields the default value instead
        /// of an exception, while every other condition and the type lookup failure propagate.
        /// </summary>
        public T_ITEM StreamItem<T_ITEM>(int key)
        {
            try
            {
                return StreamDbItems<T_ITEM>(GetDataType<T_ITEM>(), ConditionLocations.DbSyncerStreamItem, key);
            }
            catch (ToolControlException ex)
            {
                if (ex.Condition.Condition == ConditionCodes.ServiceNotReady)
                {
                    return default(T_ITEM);
                }

                throw;
            }
        }

        /// <summary>
        /// Whole-table variant: no key is sent, and the result is cast to a list of the item type.
        /// Unlike StreamItem, it lets ServiceNotReady propagate to the caller.
        /// </summary>
        public List<T_ITEM> StreamItems<T_ITEM>()
        {
            return StreamDbItems<List<T_ITEM>>(GetDataType<T_ITEM>(), ConditionLocations.DbSyncerStreamItems);
        }

        public List<EventDisplay> SyncDisplayEventLogs(WcfDbEventStreamRequest request)
        {
            // The caller's filter travels in EventData of a request typed EventLogDisplay, and the
            // reply is cast to a list of display rows.
            var streamRequest = new WcfDbStreamRequest { DataType = DbStreamDataTypes.EventLogDisplay, EventData = request };
            return StreamDbItems<List<EventDisplay>>(streamRequest, ConditionLocations.DbSyncerSyncDisplayEventLogs);
        }

        public List<WcfEmployeeToken> SyncEmployeeTokens()
        {
            return StreamDbItems<List<WcfEmployeeToken>>(DbStreamDataTypes.EmployeeTokens, ConditionLocations.DbSyncerSyncEmployeeTokens);
        }

        public List<WcfToolQuantityMonitor> SyncToolQuantityMonitors(int locationId, int? masterToolId = null)
        {
            // locationId is always sent. masterToolId is optional and goes out as null when
            // omitted.
            var request = new WcfDbToolQuantityMonitorStreamRequest
            {
                DataType = DbStreamDataTypes.ToolQuantityMonitors,
                LocationId = locationId,
                MasterToolId = masterToolId
            };

            return StreamDbItems<List<WcfToolQuantityMonitor>>(request, ConditionLocations.DbSyncerSyncToolQuantityMonitors);
        }

        public List<WcfTrackingBag> StreamTrackingBags() =>
            StreamDbItems<List<WcfTrackingBag>>(DbStreamDataTypes.TrackingBags, ConditionLocations.DbSyncerStreamTrackingBags);

        public WcfServiceParameters StreamParameters() =>
            StreamDbItems<WcfServiceParameters>(DbStreamDataTypes.Parameters, ConditionLocations.DbSyncerStreamParameters);

        public List<WcfToolDisplay> StreamWcfToolDisplay_DropOffCandidates(int filterByEmployeeId, int requestingEmployeeId)
        {
            // Both employee ids are handed to the request's constructor, which sets up the request
            // from them.
            WcfToolDisplay_DropOffCandidate_StreamRequest request = new WcfToolDisplay_DropOffCandidate_StreamRequest(filterByEmployeeId, requestingEmployeeId);
            
            return StreamDbItems<List<WcfToolDisplay>>(request, ConditionLocations.DbSyncerStreamWcfToolDisplay_DropOffCandidates);
        }

        public List<WcfToolDisplay> StreamWcfToolDisplay_IssuedToolLockOut(int filterByEmployeeId)
        {
            WcfToolDisplay_IssuedToolLockOut_StreamRequest request = new WcfToolDisplay_IssuedToolLockOut_StreamRequest(filterByEmployeeId);

            return StreamDbItems<List<WcfToolDisplay>>(request, ConditionLocations.DbSyncerStreamWcfToolDisplay_IssuedToolLockOut);
        }

        public List<WcfCustomization> StreamCustomizations(int? employeeId = null, int? locationId = null, int? customId = null)
        {
            // Each filter is optional and sent as null when omitted, so calling with no arguments
            // sends a request with no filter values set.
            WcfCustomizationStreamRequest request = new WcfCustomizationStreamRequest
            {
                DataType = DbStreamDataTypes.Customizations,
                LocationId = locationId,
                EmployeeId = employeeId,
                CustomizationId = customId
            };
            
            return StreamDbItems<List<WcfCustomization>>(request, ConditionLocations.DbSyncerSyncToolQuantityMonitors);
        }
        
        public WcfMasterToolData StreamMasterToolData(int masterToolId)
        {   
            // Keys the MasterToolsData request by one master tool id. The reply is still a list,
            // so the first row is returned, or the default value when the list is empty.
            var request = new WcfDbStreamRequest { DataType = DbStreamDataTypes.MasterToolsData, DataKey = masterToolId };
            
            var resultList = StreamDbItems<List<WcfMasterToolData>>(request, ConditionLocations.DbSyncerStreamMasterToolData);
            
            return resultList.FirstOrDefault();
        }

        protected object DeserializeStreamRequest(DbStreamDataTypes type, int? dataKey = null)
        {
            // Wraps a type and an optional key in a plain request, the form used by every table
            // step in the sync chain.
            return DeserializeStreamRequest(new WcfDbStreamRequest { DataType = type, DataKey = dataKey });
        }

        /// <summary>
        /// Sends the request over mService, deserializes the whole stream with the shared formatter
        /// and closes it. data is assigned only inside the callback, so if the wrapper returns
        /// without the callback assigning it, null is returned. The table steps then pass that null
        /// on to the writers, which write nothing.
        /// </summary>
        protected object DeserializeStreamRequest(WcfDbStreamRequest request)
        {
            mLog.Append("Downloading ");
            // Timing covers both the request and the deserialization. The writer that follows
            // restarts the stopwatch, so a step logs a line like "UnitsSync Downloading took 12
            // msec. Writing 40 items to db took 30 msec."
            mStopWatch.Restart();

            object data = null;
            ServiceOperationWrapper.TryServiceOp_Exception(mInfo, ConditionLocations.DbSyncerDeserializeStreamRequest,
                () =>
                {
                    // The using block disposes the stream even when Deserialize throws on a
                    // rejected type.
                    using (Stream stream = mService.DbStream(request))
                    {
                        data = mFormatter.Deserialize(stream);
                    }
                }, false);

            mStopWatch.Stop();
            mLog.Append($"took {mStopWatch.ElapsedMilliseconds} msec. ");

            return data;
        }

        /// <summary>
        /// Resolves each type named in the stream and rejects it unless IsAllowed accepts it, so
        /// deserialization stops at the first type that fails.
        /// </summary>
        private sealed class StreamTypeBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // With throwOnError false, a name that does not resolve yields null. That case is
                // rejected the same way as a disallowed type.
                Type type = Type.GetType($"{typeName}, {assemblyName}", false);
                if (type == null || !IsAllowed(type))
                {
                    throw new SerializationException($"Type {typeName} is not allowed in a db stream");
                }

                return type;
            }

            /// <summary>
            /// Checks a type recursively: arrays by their element type, and closed generics by
            /// their definition and every type argument. Example: List&lt;Nullable&lt;int&gt;&gt;
            /// passes because List&lt;&gt; is a core-library type in System.Collections.Generic,
            /// Nullable&lt;&gt; is listed, and int is primitive. If any one argument fails, the
            /// whole type is refused.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }

                // Open definitions skip this branch and are judged by the checks below, which is
                // how List<> and Nullable<> themselves pass.
                if (type.IsGenericType && !type.IsGenericTypeDefinition)
                {
                    return IsAllowed(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsAllowed);
                }

                // Nullable<> here is the open definition, reached through the generic branch above
                // with its argument checked separately.
                if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                    || type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(DateTimeOffset) || type == typeof(Nullable<>))
                {
                    return true;
                }

                // Beside the framework's plain data types, only the types of the program's own
                // assemblies: a framework type in a stream could run code as it is read.
                string ns = type.Namespace ?? string.Empty;
                // Core-library types pass only from System.Collections.Generic. A type from any
                // assembly not loaded from the global assembly cache passes without further
                // checks.
                return (type.Assembly == typeof(object).Assembly && ns == "System.Collections.Generic")
                       || !type.Assembly.GlobalAssemblyCache;
            }
        }

        /// <summary>
        /// Adds items one at a time, so a failure can be traced to a single row. The log gets the
        /// elapsed time and the failing item's LogInfo, then the exception is rethrown and later
        /// items are not added. A null list logs an empty count ("Writing  items") and writes
        /// nothing, while an empty list logs 0.
        /// </summary>
        private void WriteItemsToDb<T>(List<T> itemList, IDbUpdater<T> db) where T : class, ILoggable
        {
            mLog.Append($"Writing {itemList?.Count} items to db ");
            mStopWatch.Restart();

            if (itemList != null)
            {
                foreach (T item in itemList)
                {
                    try
                    {
                        db.Add(item);
                    }
                    catch (Exception)
                    {
                        // The stopwatch is stopped before logging, so the failure entry records
                        // the time up to the failing Add.
                        mStopWatch.Stop();
                        mLog.Append($"failed at {mStopWatch.ElapsedMilliseconds} msec. ");
                        mLog.AppendLine("ERROR: failed to add: " + item?.LogInfo());
                        throw;
                    }
                }
            }

            mStopWatch.Stop();
            mLog.Append($"took {mStopWatch.ElapsedMilliseconds} msec.\n");
        }

        /// <summary>
        /// Hands the whole list to the updater in one call, so a failure is logged without naming
        /// an item. Null and empty lists are handled as in WriteItemsToDb, with the same log text.
        /// </summary>
        protected void WriteItemsToDbBulk<T>(List<T> itemList, IDbUpdaterBulk<T> db) where T : class, ILoggable
        {
            mLog.Append($"Writing {itemList?.Count} items to db ");
            mStopWatch.Restart();
            if (itemList != null)
            {
                try
                {
                    db.Add(itemList);
                }
                catch (Exception)
                {
                    mStopWatch.Stop();
                    mLog.Append($"failed at {mStopWatch.ElapsedMilliseconds} msec. ");
                    mLog.AppendLine("ERROR: failed to bulk add");
                    throw;
                }

            }
            mStopWatch.Stop();
            mLog.Append($"took {mStopWatch.ElapsedMilliseconds} msec.\n");
        }

        private void LocalFileServersSync()
        {
            SynchronizationStatusUpdated(GUIStrings.LocalFileServers);
            mLog.Append("LocalFileServersSync ");
            // This is the pattern of the table steps below: status message, step name in the log,
            // download by stream type, cast to that stream's list type, and write. A stream of
            // another type makes the cast throw, which aborts SyncWithService.
            WriteItemsToDbBulk((List<WcfLocalFileServer>)DeserializeStreamRequest(DbStreamDataTypes.LocalFileServers), new LocalFileServerDb(mDbConnection, mUseServiceDb));
        }

        private void ConfigurationsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.SystemConfiguration);
            mLog.Append("ConfigurationsSync ");
            WriteItemsToDbBulk((List<WcfConfig>)DeserializeStreamRequest(DbStreamDataTypes.Configurations), new ConfigDb(mDbConnection));
        }

        private void LocationGenericsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.SubLocations);
            mLog.Append("LocationGenericsSync ");
            WriteItemsToDbBulk((List<WcfLocationGeneric>)DeserializeStreamRequest(DbStreamDataTypes.LocationGenerics), new LocationGenericDb(mDbConnection, mUseServiceDb));
        }

        private void LocationTemplatesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Template);
            mLog.Append("LocationTemplatesSync ");
            WriteItemsToDbBulk((List<WcfTemplate>)DeserializeStreamRequest(DbStreamDataTypes.LocationsTemplates), new LocationTemplateDb(mDbConnection, mUseServiceDb));
        }

        private void LocationTemplatesGenericsSync()
        {
            SynchronizationStatusUpdated(EnumStrings.HotLinkTargetTypes_LocationsTab + " - " + GUIStrings.Template);
            mLog.Append("LocationTemplatesGenericsSync ");
            // Reuses the LocationTemplateDb updater class from LocationTemplatesSync with a
            // WcfTemplate_Generic list. The generic argument is inferred from both arguments, so
            // that class must implement the bulk interface for both item types.
            WriteItemsToDbBulk((List<WcfTemplate_Generic>)DeserializeStreamRequest(DbStreamDataTypes.LocationTemplatesGenerics), new LocationTemplateDb(mDbConnection, mUseServiceDb));
        }

        private void ProfilesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Profiles);
            mLog.Append("ProfilesSync ");
            // Profiles are written item by item, so a failing profile is named in the log by its
            // LogInfo.
            WriteItemsToDb((List<WcfProfile>)DeserializeStreamRequest(DbStreamDataTypes.Profiles), new ProfileDb(mDbConnection, mUseServiceDb));
        }

        private void ShiftsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Shifts);
            mLog.Append("ShiftsSync ");
            WriteItemsToDbBulk((List<WcfShift>)DeserializeStreamRequest(DbStreamDataTypes.Shifts), new ShiftsDb(mDbConnection, mUseServiceDb));
        }

        private void CustomTextSync()
        {
            SynchronizationStatusUpdated(GUIStrings.CustomText);
            mLog.Append("CustomTextSync ");
            WriteItemsToDbBulk((List<WcfCustomText>)DeserializeStreamRequest(DbStreamDataTypes.CustomText), new CustomTextDb(mDbConnection, mUseServiceDb));
        }

        private void MaintenanceTypesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.MaintenanceTypes);
            mLog.Append("MaintenanceTypesSync ");
            WriteItemsToDbBulk((List<WcfMaintenanceType>)DeserializeStreamRequest(DbStreamDataTypes.MaintenanceTypes), new MaintenanceTypeDb(mDbConnection, mUseServiceDb));
        }

        private void StatusTypesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.StatusTypes);
            mLog.Append("StatusTypesSync ");
            WriteItemsToDbBulk((List<WcfStatusType>)DeserializeStreamRequest(DbStreamDataTypes.StatusTypes), new StatusTypeDb(mDbConnection, mUseServiceDb));
        }

        private void CertificationsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Certifications);
            mLog.Append("CertificationsSync ");
            WriteItemsToDbBulk((List<WcfCertification>)DeserializeStreamRequest(DbStreamDataTypes.Certifications), new CertificationDb(mDbConnection, mUseServiceDb));
        }

        private void UnitsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Units);
            mLog.Append("UnitsSync ");
            WriteItemsToDbBulk((List<WcfUnit>)DeserializeStreamRequest(DbStreamDataTypes.Units), new UnitDb(mDbConnection, mUseServiceDb));
        }

        private void VerificationsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Verifications);
            mLog.Append("VerificationsSync ");
            WriteItemsToDbBulk((List<WcfVerification>)DeserializeStreamRequest(DbStreamDataTypes.Verifications), new VerificationDb(mDbConnection, mUseServiceDb));
        }

        /// <summary>
        /// Virtual, so a derived syncer can replace how locations are fetched or written while the
        /// call keeps its place after VerificationsSync.
        /// </summary>
        protected virtual void LocationsSync()
        {
            SynchronizationStatusUpdated(EnumStrings.HotLinkTargetTypes_LocationsTab);
            mLog.Append("LocationsSync ");
            WriteItemsToDbBulk((List<WcfLocation>)DeserializeStreamRequest(DbStreamDataTypes.Locations), new LocationDb(mDbConnection, mUseServiceDb));
        }

        private void GroupsSync()
        {
            SynchronizationStatusUpdated(EnumStrings.HotLinkTargetTypes_GroupsTab);
            mLog.Append("GroupsSync ");
            WriteItemsToDbBulk((List<WcfGroup>)DeserializeStreamRequest(DbStreamDataTypes.Groups), new GroupDb(mDbConnection, mUseServiceDb));
        }

        protected virtual void BatteriesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Batteries);
            mLog.Append("BatteriesSync ");
            WriteItemsToDbBulk((List<WcfBattery>)DeserializeStreamRequest(DbStreamDataTypes.Batteries), new BatteryDb(mDbConnection));
        }
		
		private void LocationsFavoritesSync()
        {
            SynchronizationStatusUpdated(EnumStrings.HotLinkTargetTypes_LocationsTab + ": " + GUIStrings.Favorites);
            mLog.Append("LocationsFavoritesSync ");
            WriteItemsToDbBulk((List<WcfIdRelation>)DeserializeStreamRequest(DbStreamDataTypes.LocationsFavorites), new LocationsFavoritesDb(mDbConnection));
        }

        private void LocationsTreeSync()
        {
            SynchronizationStatusUpdated(GUIStrings.LocationTree);
            mLog.Append("LocationsTreeSync ");
            WriteItemsToDbBulk((List<WcfLocationClosure>)DeserializeStreamRequest(DbStreamDataTypes.LocationTreeFull), new LocationTreeDb(mDbConnection));
        }

        private void MasterToolsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.MasterTool);
            mLog.Append("MasterToolsSync ");
            // Unlike the other updaters, MasterToolDb receives the field cache, which may be null
            // and was refreshed by UpdateUserDefinedColumns earlier in the chain when present.
            WriteItemsToDbBulk((List<WcfMasterTool>)DeserializeStreamRequest(DbStreamDataTypes.MasterTools), new MasterToolDb(mDbConnection, mUseServiceDb, mInfo.UserDefinedFieldCache));
        }

        private void MasterToolsDataSync()
        {
            // For the employee GUI type this step does nothing at all: no status message, log text
            // or download.
            if (mInfo.GuiType != GuiTypes.EmployeeUi)
            {
                SynchronizationStatusUpdated(GUIStrings.MasterTool + ": " + GUIStrings.Data);
                mLog.Append("MasterToolsDataSync ");
                WriteItemsToDbBulk((List<WcfMasterToolData>)DeserializeStreamRequest(DbStreamDataTypes.MasterToolsData), new MasterToolsDataDb(mDbConnection));
            }
        }

        private void MasterToolParentChildsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.MasterToolKitTemplates);
            mLog.Append("MasterToolParentChildsSync ");
            WriteItemsToDbBulk((List<WcfMasterToolParentChild>)DeserializeStreamRequest(DbStreamDataTypes.MasterToolParentChilds), new MasterToolsParentChildDb(mDbConnection));
        }

        private void DefaultToolsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.DefaultPartNumberDescription);
            mLog.Append("DefaultToolsSync ");
            WriteItemsToDbBulk((List<WcfDefaultTool>)DeserializeStreamRequest(DbStreamDataTypes.DefaultTools), new DefaultToolDb(mDbConnection, mUseServiceDb));
        }

        private void MasterMaintenancesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.MasterMaintenance);
            mLog.Append("MasterMaintenancesSync ");
            WriteItemsToDbBulk((List<WcfMasterMaintenance>)DeserializeStreamRequest(DbStreamDataTypes.MasterMaintenance), new MasterMaintenanceDb(mDbConnection, mUseServiceDb));
        }

        protected virtual void EmployeesSync()
        {
            SynchronizationStatusUpdated(EnumStrings.HotLinkTargetTypes_EmployeesTab);
            mLog.Append("EmployeesSync ");
            WriteItemsToDbBulk((List<WcfEmployee>)DeserializeStreamRequest(DbStreamDataTypes.Employees), new EmployeeDb(mDbConnection, mUseServiceDb));
        }

        protected virtual void ToolsSync()
        {
            SynchronizationStatusUpdated(EnumStrings.HotLinkTargetTypes_ToolsTab);
            mLog.Append("ToolsSync ");
            WriteItemsToDbBulk((List<WcfTool>)DeserializeStreamRequest(DbStreamDataTypes.Tools), new ToolsDb(mDbConnection, mUseServiceDb));
        }

        protected virtual void ToolParentChildsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Kits);
            mLog.Append("ToolParentChildsSync ");
            WriteItemsToDbBulk((List<WcfToolsParentChild>)DeserializeStreamRequest(DbStreamDataTypes.ToolParentChilds), new ToolsParentChildDb(mDbConnection));
        }

        protected virtual void DevicesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Devices);
            mLog.Append("DevicesSync ");
            WriteItemsToDbBulk((List<WcfDevice>)DeserializeStreamRequest(DbStreamDataTypes.Devices), new DeviceDb(mDbConnection));
        }

        private void EmployeeLocationProfilesSync()
        {
            SynchronizationStatusUpdated(EnumStrings.HotLinkTargetTypes_EmployeesTab + " - " + EnumStrings.HotLinkTargetTypes_LocationsTab);
            mLog.Append("EmployeeLocationProfilesSync ");
            WriteItemsToDbBulk((List<WcfProfileToLocation>)DeserializeStreamRequest(DbStreamDataTypes.EmployeesLocationsProfiles), new EmployeeLocationProfilesDb(mDbConnection));
        }

        private void EmployeesGroupsSync()
        {
            SynchronizationStatusUpdated(EnumStrings.HotLinkTargetTypes_EmployeesTab + " - " + EnumStrings.HotLinkTargetTypes_GroupsTab);
            mLog.Append("EmployeesGroupsSync ");
            // The same WcfIdRelation list type serves several relation tables. The stream type and
            // the updater passed alongside decide which table is filled.
            WriteItemsToDbBulk((List<WcfIdRelation>)DeserializeStreamRequest(DbStreamDataTypes.EmployeesGroups), new EmployeesGroupsDb(mDbConnection));
        }

        protected virtual void IssuedToolsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.ToolsIssued);
            mLog.Append("IssuedToolsSync ");
            WriteItemsToDbBulk((List<WcfIssuedTool>)DeserializeStreamRequest(DbStreamDataTypes.IssuedTools), new IssuedToolDb(mDbConnection));
        }

        private void EmployeeLocationContactsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.ResponsibleEmployee);
            mLog.Append("EmployeeLocationContactsSync ");
            WriteItemsToDbBulk((List<WcfIdRelation>)DeserializeStreamRequest(DbStreamDataTypes.LocationsContacts), new LocationsContactsDb(mDbConnection));
        }

        private void GroupsLocationsProfilesSync()
        {
            SynchronizationStatusUpdated(EnumStrings.HotLinkTargetTypes_GroupsTab + " - " + EnumStrings.HotLinkTargetTypes_LocationsTab);
            mLog.Append("GroupsLocationsProfilesSync ");
            WriteItemsToDbBulk((List<WcfProfileToLocation>)DeserializeStreamRequest(DbStreamDataTypes.GroupsLocationsProfiles), new GroupsLocationsProfilesDb(mDbConnection));
        }

        protected virtual void ToolStatusSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Status);
            mLog.Append("ToolStatusSync ");
            WriteItemsToDbBulk((List<WcfToolStatus>)DeserializeStreamRequest(DbStreamDataTypes.ToolStatus), new ToolStatusDb(mDbConnection));
        }

        protected virtual void NotificationsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Notifications);
            mLog.Append("NotificationsSync ");
            // Written item by item, like profiles, so a failing notification is identified in the
            // log.
            WriteItemsToDb((List<WcfNotification>)DeserializeStreamRequest(DbStreamDataTypes.Notifications), new NotificationsDb(mDbConnection, mUseServiceDb));
        }

        protected virtual void ScheduledReportsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.ScheduledReports);
            mLog.Append("ScheduledReportsSync ");
            // Also written item by item, so the log names the scheduled report that failed.
            WriteItemsToDb((List<WcfScheduledReport>)DeserializeStreamRequest(DbStreamDataTypes.ScheduledReports), new ScheduledReportDb(mDbConnection, mUseServiceDb));
        }

        protected virtual void ToolMaintenancesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.ToolMaintenance);
            mLog.Append("ToolMaintenancesSync ");
            WriteItemsToDbBulk((List<WcfToolMaintenance>)DeserializeStreamRequest(DbStreamDataTypes.ToolMaintenance), new ToolMaintenanceDb(mDbConnection, false));
        }

        /// <summary>
        /// This step handles one object, not a list: a single parameters object is downloaded, then
        /// the stored parameters are validated and updated with it, each timed on its own. If the
        /// download throws, neither validation nor update is called.
        /// </summary>
        protected virtual void ServiceParametersSync()
        {
            SynchronizationStatusUpdated(GUIStrings.ServiceConfiguration);
            mLog.Append("ServiceParametersSync ");
            var db = new ServiceParametersDb(mDbConnection);

            var serviceParams = (WcfServiceParameters)DeserializeStreamRequest(DbStreamDataTypes.Parameters);
            mStopWatch.Restart();
            db.ValidateServiceParameters();
            mStopWatch.Stop();
            mLog.Append($"Validation took {mStopWatch.ElapsedMilliseconds} msec. ");

            mStopWatch.Restart();
            db.UpdateServiceParameters(serviceParams);
            mStopWatch.Stop();
            mLog.Append($"Update took {mStopWatch.ElapsedMilliseconds} msec.\n");
        }

        private void ProfilesGrantingSync()
        {
            SynchronizationStatusUpdated(GUIStrings.ProfileGranting);
            mLog.Append("ProfilesGrantingSync ");
            WriteItemsToDbBulk((List<WcfProfileGranting>)DeserializeStreamRequest(DbStreamDataTypes.ProfilesGranting), new ProfilesGrantingDb(mDbConnection));
        }

        protected virtual void ReportsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Reports);
            mLog.Append("ReportsSync ");
            WriteItemsToDbBulk((List<WcfReport>)DeserializeStreamRequest(DbStreamDataTypes.Reports), new ReportDb(mDbConnection, mUseServiceDb));
        }

        protected virtual void PalletsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Pallets);
            mLog.Append("PalletsSync ");
            WriteItemsToDbBulk((List<WcfPallet>)DeserializeStreamRequest(DbStreamDataTypes.Pallets), new PalletsDb(mDbConnection));
        }

        /// <summary>
        /// Empty here. A derived class's override runs at this point of the chain, between
        /// BatteriesSync and PocketsSync.
        /// </summary>
        protected virtual void ROIsSync()
        {
        }

        protected virtual void CompartmentsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Compartments);
            mLog.Append("CompartmentsSync ");
            // The last table step of the chain, followed only by the final cache refresh in
            // SyncWithService.
            WriteItemsToDbBulk((List<WcfCompartment>)DeserializeStreamRequest(DbStreamDataTypes.Compartments), new CompartmentDb(mDbConnection, mUseServiceDb, false));
        }

        protected virtual void PocketsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Pockets);
            mLog.Append("PocketsSync ");
            WriteItemsToDbBulk((List<WcfPocket>)DeserializeStreamRequest(DbStreamDataTypes.Pockets), new PocketsDb(mDbConnection, mUseServiceDb));
        }

        /// <summary>
        /// Empty here. An override still runs right after PocketsSync, as the call order in
        /// SyncWithService requires.
        /// </summary>
        protected virtual void PocketSignaturesSync()
        {
        }

        /// <summary>
        /// Empty here. An override would run after the pocket steps and before PalletsSync.
        /// </summary>
        protected virtual void DrawerDataSync()
        {
        }

        private void AuditTypesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.AuditTypes);
            mLog.Append("AuditTypesSync ");
            WriteItemsToDbBulk((List<WcfAuditType>)DeserializeStreamRequest(DbStreamDataTypes.AuditTypes), new AuditTypeDb(mDbConnection, mUseServiceDb));
        }

        private void AuditTypesLocationsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.AuditTypes + " - " + GUIStrings.Location);
            mLog.Append("AuditTypesLocationsSync ");
            WriteItemsToDbBulk((List<WcfIdRelation>)DeserializeStreamRequest(DbStreamDataTypes.AuditTypesLocations), new AuditTypesLocationsDb(mDbConnection));
        }

        private void AuditTypesMaintenanceTypesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.AuditTypes + " - " + GUIStrings.MaintenanceTypes);
            mLog.Append("AuditTypesMaintenanceTypesSync ");
            WriteItemsToDbBulk((List<WcfIdRelation>)DeserializeStreamRequest(DbStreamDataTypes.AuditTypesMaintenanceTypes), new AuditTypesMaintenanceTypesDb(mDbConnection));
        }

        private void AuditTypesStatusTypesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.AuditTypes + " - " + GUIStrings.StatusTypes);
            mLog.Append("AuditTypesStatusTypesSync ");
            WriteItemsToDbBulk((List<WcfIdRelation>)DeserializeStreamRequest(DbStreamDataTypes.AuditTypesStatusTypes), new AuditTypesStatusTypesDb(mDbConnection));
        }

        /// <summary>
        /// Empty here. An override runs after the audit type relation steps.
        /// </summary>
        protected virtual void DeviceParameterSync()
        {
        }

        /// <summary>
        /// Empty here. An override runs just before CompartmentsSync.
        /// </summary>
        protected virtual void CustomizationSync()
        {
        }

        protected virtual void UserDefinedFieldsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.UserDefinedFields);
            mLog.Append("UserDefinedFieldsSync ");
            WriteItemsToDbBulk((List<WcfUserDefinedField>)DeserializeStreamRequest(DbStreamDataTypes.UserDefinedFields), new UserDefinedFieldDb(mDbConnection, mUseServiceDb));
        }

        /// <summary>
        /// Gives the local tables one column per user-defined field. With no cache, the definitions
        /// are read straight from the database. With a cache, it is refreshed first, so fields just
        /// written by UserDefinedFieldsSync are included. The whole method, cache refresh included,
        /// is timed as one block.
        /// </summary>
        protected virtual void UpdateUserDefinedColumns()
        {
            SynchronizationStatusUpdated(GUIStrings.UserDefinedFields + ": " + GUIStrings.Database);
            mLog.Append("UpdateUserDefinedColumns ");
            mStopWatch.Restart();

            List<WcfUserDefinedField> wcfUserDefinedFields;
            if (mInfo.UserDefinedFieldCache == null)
            {
                wcfUserDefinedFields = new WcfUserDefinedFieldGetter(mDbConnection).GetAll();

            }
            else
            {
                // Refresh cache to get new UserDefinedFields
                mInfo.UserDefinedFieldCache.RefreshCache(mDbConnection);

                wcfUserDefinedFields = mInfo.UserDefinedFieldCache.GetAllUserDefinedFields(mDbConnection);
            }

            // Every definition read is passed to AddColumn, not only those new in this sync. How
            // an existing column is treated depends on AddColumn.
            mLog.Append($"Updating db to add {wcfUserDefinedFields.Count} user defined columns ");
            // Must still run DB sync to UserDefinedField database before using UdfExtensions.AddColumn so that the Value Types are in the database prior
            new UserDefinedFieldDb(mDbConnection, mUseServiceDb);

            foreach (WcfUserDefinedField wcfUserDefinedField in wcfUserDefinedFields)
            {
                wcfUserDefinedField.AddColumn(mDbConnection);
            }

            mStopWatch.Stop();
            mLog.Append($"took {mStopWatch.ElapsedMilliseconds} msec.\n");
        }
    }
}
