/*
 * Holds one row of summarised issue figures for the dashboard: issued, alert and
 * managed-out-of-box tool counts, plus how many users and devices hold issued tools. The values
 * are set once in the constructor and then only read. The base class receives the hot-link type,
 * with the id passed twice and the name in between.
 */
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlDatabase.DisplayClasses
{
    /// <summary>
    /// This is the display wrapper around parts of distilled status information
    /// </summary>
    public class DashboardStatusDisplay : HotLinkListProviderBase
    {
        /// <summary>
        /// The parameter names differ from the properties: users fills IssuedUsersCount and
        /// deviceCount fills IssuedFromDevicesCount.
        /// </summary>
        public DashboardStatusDisplay(int id, string name, int issued, int users, int alerts, 
            bool deviceHasManagedOutStatus, int managedOutOfBoxCount,
            int deviceCount, HotLinkTargetTypes type) : base(type, id, name, id)
        {
            IssuedCount = issued;
            AlertCount = alerts;
            IssuedUsersCount = users;
            ManagedOutOfBoxCount = managedOutOfBoxCount;
            DeviceHasManagedOutStatus = deviceHasManagedOutStatus;
            IssuedFromDevicesCount = deviceCount;
        }

        public int IssuedCount { get; }

        public int AlertCount { get; }

        public int IssuedUsersCount { get; }

        public int IssuedFromDevicesCount { get; }

        public int ManagedOutOfBoxCount { get; }

        public bool DeviceHasManagedOutStatus { get; }
    }
}
