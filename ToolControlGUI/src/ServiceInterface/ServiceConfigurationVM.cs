/*
 * Exposes the database connection and service details from the admin info as read-only properties
 * for display. Each editing override of the base editor throws NotSupportedException, so no
 * create, update, delete or restore flow may be routed through this editor.
 */
using System;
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

        public ServiceConfigurationVM(IAdminInfo info) : base(info, 0)
        {
            // Both values are read from info once, at construction, and can only be set privately
            // afterwards.
            DbConnectionInfo = info.DbConnectionInfo;
            ServiceInfo = info.ServiceInfo;
        }

        /// <summary>
        /// The connection is only shown here, so the editing operations of the base editor are not
        /// supported.
        /// </summary>
        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Creation throws like the other overrides, so any base-editor flow that reaches it fails
        /// here.
        /// </summary>
        public override void CreateNewItem(Action<bool> OnCreateNewResult = null, int? previouslySelectedItemId = null)
        {
            throw new NotSupportedException();
        }

        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            throw new NotSupportedException();
        }

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            throw new NotSupportedException();
        }
    }

}
