using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlSystem.Wcf;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.ServiceInterface
{
    public class ServiceConfigurationVM : AbstractMainEditorVM
    {
        public WcfDbConnectionInfo DbConnectionInfo { get; private set; }
        public WcfServiceInfo ServiceInfo { get; private set; }

        /// <summary>
        /// The values are captured once at construction and do not follow later changes to info.
        /// </summary>
        public ServiceConfigurationVM(IAdminInfo info) : base(info, 0)
        {
            DbConnectionInfo = info.DbConnectionInfo;
            ServiceInfo = info.ServiceInfo;
        }
    }

}
