/*
 * Holds system-wide dashboard totals as settable integers: device online and offline counts,
 * issued tool totals, and the users and devices holding issued tools. Every value defaults to zero
 * until assigned.
 */
namespace ToolControlDatabase.DisplayClasses
{
    public class SystemStatusDataDisplay
    {
        public int DevicesOnline
        {
            get;
            set;
        }
        
        public int DevicesOffline
        {
            get;
            set;
        }

        public int ToolsIssued
        {
            get;
            set;
        }

        public int UsersWithIssued
        {
            get;
            set;
        }

        public int DevicesWithIssued
        {
            get;
            set;
        }
        /// <summary>
        /// Counts tools that are issued and alerted, separate from the plain issued total.
        /// </summary>
        public int ToolsIssuedAlerts { get; set; }
        public int ToolsIssuedManagedOutOfBox { get; set; }
        public int ToolsManaged { get; set; }
    }
}
