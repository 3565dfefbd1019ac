using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.Update;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads tools with everything a tool screen shows: master tool, home location and its path,
    /// issue, maintenances, statuses, issue unit, kit parent, pocket, compartment and process
    /// (tracking bag and originator). The tools are read with WcfToolGetter's filters; the rest is
    /// looked up per tool, with master tools, locations, employees and units remembered for the
    /// life of the getter.
    /// </summary>
    public class WcfToolDisplayGetter : IGetter<WcfToolDisplay>
    {
        private DbConnection mDbConnection;
        private readonly IUserDefinedFieldCacheProvider mUdfCache;
        private readonly Dictionary<int, WcfStatusType> mStatusTypes;

        private readonly Dictionary<int, WcfMasterTool> mMasterTools = new Dictionary<int, WcfMasterTool>();
        private readonly Dictionary<int, WcfLocation> mLocations = new Dictionary<int, WcfLocation>();
        private readonly Dictionary<int, WcfEmployee> mEmployees = new Dictionary<int, WcfEmployee>();
        private readonly Dictionary<int, WcfUnit> mUnits = new Dictionary<int, WcfUnit>();
        private readonly Dictionary<int, List<WcfMasterMaintenance>> mMasterMaintenances = new Dictionary<int, List<WcfMasterMaintenance>>();
        private readonly Dictionary<int, WcfMaintenanceType> mMaintenanceTypes = new Dictionary<int, WcfMaintenanceType>();
        private readonly Dictionary<(int, int), string> mPaths = new Dictionary<(int, int), string>();
        private bool? mHasProcesses;

        /// <param name="statusTypes">The status types, to join the tools' statuses with; null reads them.</param>
        public WcfToolDisplayGetter(DbConnection dbConnection, IUserDefinedFieldCacheProvider udfCache, List<WcfStatusType> statusTypes = null)
        {
            mDbConnection = dbConnection;
            mUdfCache = udfCache;
            mStatusTypes = (statusTypes ?? new WcfStatusTypeGetter(dbConnection).GetAll()).GroupBy(s => s.Id).ToDictionary(g => g.Key, g => g.First());
        }

        public void RefreshDbConnection(DbConnection newConnection)
        {
            mDbConnection = newConnection;
            mHasProcesses = null;
        }

        public WcfToolDisplay GetByPrimaryKey(int key)
        {
            WcfTool tool = new WcfToolGetter(mDbConnection).GetByPrimaryKey(key);
            return tool == null ? null : Build(tool);
        }

        public DbCache<WcfToolDisplay, int> GetPrimaryKeyCache()
        {
            return new DbCache<WcfToolDisplay, int>(GetByPrimaryKey);
        }

        public List<WcfToolDisplay> FilterByPrimaryKeys(IEnumerable<int> keys)
        {
            return BuildAll(new WcfToolGetter(mDbConnection).FilterByPrimaryKeys(keys));
        }

        public List<WcfToolDisplay> GetAll()
        {
            return BuildAll(new WcfToolGetter(mDbConnection).GetAll());
        }

        public List<WcfToolDisplay> GetAll(int offset, int limit, out int count)
        {
            return BuildAll(new WcfToolGetter(mDbConnection).GetAll(offset, limit, out count));
        }

        /// <summary>
        /// The tool when it is kept at the location (its device location or home location is the
        /// location) and, unless includeDeactivated, active; else null.
        /// </summary>
        public WcfToolDisplay GetByToolIdAndLocationId(int toolId, int locationId, bool includeDeactivated = false)
        {
            return Filter("{0}.ID = @toolId AND " + AtLocation + Active(includeDeactivated),
                P("@toolId", toolId), P("@locationId", locationId)).FirstOrDefault();
        }

        public List<WcfToolDisplay> FilterByMasterToolIdAndLocationId(int masterToolId, int locationId, bool includeDeactivated = false)
        {
            return Filter("{0}.MasterToolID = @masterToolId AND " + AtLocation + Active(includeDeactivated),
                P("@masterToolId", masterToolId), P("@locationId", locationId));
        }

        /// <summary>
        /// The active tools whose pocket is in the drawer.
        /// </summary>
        public List<WcfToolDisplay> FilterByDrawerNumber(int drawerNumber)
        {
            return Filter("{0}.PocketID IN (SELECT ID FROM Pockets WHERE Drawer = @drawer)" + Active(false), P("@drawer", drawerNumber));
        }

        public List<WcfToolDisplay> FilterByLocationId(int locationId, bool includeDeactivated = false)
        {
            return Filter(AtLocation + Active(includeDeactivated), P("@locationId", locationId));
        }

        /// <summary>
        /// The tools issued to the employee whose home location is the location.
        /// </summary>
        public List<WcfToolDisplay> FilterByIssuedToEmployeeAndLocationId(int employeeId, int locationId)
        {
            return Filter("{0}.HomeLocationID = @locationId AND {0}.ID IN (SELECT ToolID FROM IssuedTools WHERE EmployeeID = @employeeId)",
                P("@locationId", locationId), P("@employeeId", employeeId));
        }

        /// <summary>
        /// The active tools in no compartment.
        /// </summary>
        public List<WcfToolDisplay> FilterByNotAssignedToCompartment()
        {
            return Filter("{0}.ID NOT IN (SELECT ToolID FROM Compartments WHERE ToolID IS NOT NULL)" + Active(false));
        }

        private const string AtLocation = "({0}.DeviceLocationID = @locationId OR {0}.HomeLocationID = @locationId)";

        private static string Active(bool includeDeactivated) => includeDeactivated ? string.Empty : " AND {0}.Deactivated = 0";

        private static DbParameter P(string name, int value) => DalFactory.GetDbParameter(name, SqlDbType.Int, value);

        private List<WcfToolDisplay> Filter(string filterFormat, params DbParameter[] parameters)
        {
            var toolGetter = new WcfToolGetter(mDbConnection);
            return BuildAll(toolGetter.GetFiltered(new List<string> { string.Format(filterFormat, toolGetter.Alias) }, parameters.ToList()));
        }

        private List<WcfToolDisplay> BuildAll(IEnumerable<WcfTool> tools)
        {
            return tools.Select(Build).ToList();
        }

        /// <summary>
        /// The display of one tool.
        /// </summary>
        public WcfToolDisplay Build(WcfTool tool)
        {
            WcfMasterTool masterTool = Remember(mMasterTools, tool.MasterToolID, id => new WcfMasterToolGetter(mDbConnection, mUdfCache).GetByPrimaryKey(id));
            WcfLocation homeLocation = Location(tool.HomeLocationID);
            WcfLocation deviceLocation = Location(tool.DeviceLocationID);

            var display = new WcfToolDisplay
            {
                Tool = tool,
                MasterTool = masterTool,
                HomeLocation = homeLocation,
                HomeLocationPath = Remember(mPaths, (tool.HomeLocationID, tool.DeviceLocationID),
                    key => new LocationTreeDb(mDbConnection).GetLocationPath(key.Item1, key.Item2)),
                IssueUnit = masterTool?.IssueUnit == null ? null
                    : Remember(mUnits, masterTool.IssueUnit.Value, id => new WcfUnitGetter(mDbConnection).GetByPrimaryKey(id)),
                SupportedStatusesType = deviceLocation == null ? StatusTypeSupportedDevices.None : deviceLocation.LocationType.GetStatusTypeSupportedDevices(false),
                Pocket = tool.PocketID == null ? null : new WcfPocketGetter(mDbConnection).GetByPrimaryKey(tool.PocketID.Value),
                Compartment = new WcfCompartmentGetter(mDbConnection).GetByToolId(tool.ID)
            };

            WcfIssuedTool issued = new WcfIssuedToolGetter(mDbConnection).GetByPrimaryKey(tool.ID);
            if (issued != null)
            {
                display.IssuedTool = new WcfIssuedToolDisplay
                {
                    IssuedTool = issued,
                    Employee = Employee(issued.EmployeeId),
                    Location = issued.LocationId == null ? null : Location(issued.LocationId.Value),
                    SubLocation = issued.GenericId == null ? null : new WcfLocationGenericGetter(mDbConnection).GetByPrimaryKey(issued.GenericId.Value)
                };
            }

            List<WcfMasterMaintenance> masterMaintenances = Remember(mMasterMaintenances, tool.MasterToolID,
                id => new WcfMasterMaintenanceGetter(mDbConnection).FilterByMasterToolId(id));
            display.Maintenance = new WcfToolMaintenanceGetter(mDbConnection).FilterByToolId(tool.ID)
                .Select(tm =>
                {
                    WcfMasterMaintenance master = masterMaintenances.FirstOrDefault(mm => mm.Id == tm.MasterMaintenanceId);
                    return new WcfToolMaintenanceDisplay
                    {
                        ToolMaintenance = tm,
                        MasterMaintenance = master,
                        Type = master == null ? null : Remember(mMaintenanceTypes, master.MaintenanceTypeId, id => new WcfMaintenanceTypeGetter(mDbConnection).GetByPrimaryKey(id))
                    };
                })
                .ToList();

            display.Status = new WcfToolStatusGetter(mDbConnection).FilterByToolId(tool.ID)
                .Select(ts => new WcfToolStatusDisplay
                {
                    ToolStatus = ts,
                    StatusType = mStatusTypes.TryGetValue(ts.StatusID, out WcfStatusType type) ? type : null,
                    Employee = ts.EmployeeID == null ? null : Employee(ts.EmployeeID.Value)
                })
                .ToList();

            if (tool.ParentToolID != null)
            {
                WcfTool parent = new WcfToolGetter(mDbConnection).GetByPrimaryKey(tool.ParentToolID.Value);
                if (parent != null)
                {
                    display.KitParentDescription = Remember(mMasterTools, parent.MasterToolID, id => new WcfMasterToolGetter(mDbConnection, mUdfCache).GetByPrimaryKey(id))?.Description;
                }
            }

            // Tools in process are kept on the service database only.
            mHasProcesses = mHasProcesses ?? DbModificationHelper.DbTableExists("ToolsInProcess", mDbConnection);
            WcfToolInProcess process = mHasProcesses == true ? new WcfToolInProcessGetter(mDbConnection).GetByToolId(tool.ID) : null;
            if (process != null)
            {
                display.Originator = Employee(process.OriginatorID);
                if (process.TrackingID != null)
                {
                    display.TrackingTag = new TagDb(mDbConnection).GetByTrackingId(process.TrackingID.Value)?.Tag;
                }
            }
            return display;
        }

        private WcfLocation Location(int id) => Remember(mLocations, id, key => new WcfLocationGetter(mDbConnection).GetByPrimaryKey(key));

        private WcfEmployee Employee(int id) => Remember(mEmployees, id, key => new WcfEmployeeGetter(mDbConnection).GetByPrimaryKey(key));

        private static TValue Remember<TKey, TValue>(Dictionary<TKey, TValue> cache, TKey key, System.Func<TKey, TValue> read)
        {
            if (!cache.TryGetValue(key, out TValue value))
            {
                value = read(key);
                cache[key] = value;
            }
            return value;
        }
    }
}
