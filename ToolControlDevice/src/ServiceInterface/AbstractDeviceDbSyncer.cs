using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlGUI;
using ToolControlGUI.ServiceInterface;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.ServiceInterface
{
    /// <summary>
    /// Common base for device-side join syncers. It stores the joining location and turns off the
    /// service-only sync steps.
    /// </summary>
    public class AbstractDeviceDbSyncer : DbSyncer
    {
        protected readonly int mJoiningLocationId;

        protected AbstractDeviceDbSyncer(IDisplayManagerInfo info, int joiningLocationId) : base(info)
        {
            mJoiningLocationId = joiningLocationId;
        }

        /// <summary>
        /// Notifications, reports, scheduled reports and service parameters are skipped during
        /// joins. These overrides return without fetching anything.
        /// </summary>
        protected override void NotificationsSync()
        {
            return; //don't use this for joins
        }

        protected override void ReportsSync()
        {
            return; //don't use this for joins
        }

        protected override void ScheduledReportsSync()
        {
            return; //don't use this for joins
        }

        protected override void ServiceParametersSync()
        {
            return; //don't use this for joins
        }
    }
}
