using System;
using System.ComponentModel;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Locations.AuditTypes;
using ToolControlGUI.Locations.ToolQuantityMonitors;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations
{
    /// <summary>
    /// Editor panel of the locations screen: the location's card and name, its config, audit
    /// types, employee and group profiles, attachments and tool quantity monitors, saved together
    /// as one location update. A new location goes under the selected one, as one of the types that
    /// may stand there.
    /// </summary>
    public class LocationMainEditorVM : AbstractMainEditorVM
    {
        public LocationMainEditorVM(IDisplayManagerInfo info) : base(info, 0, true)
        {
            IdCard = new LocationIdCardVM(info);
            AddChildEditor(IdCard);

            InfoEditor = new LocationInfoEditorVM(info);
            AddChildEditor(InfoEditor);

            ConfigEditor = new LocationConfigEditorVM(info);
            AddChildEditor(ConfigEditor);

            AuditTypesEditor = new LocationAuditTypesEditorVM(info);
            AddChildEditor(AuditTypesEditor);

            EmployeesEditor = new LocationEmployeesVM(info);
            AddChildEditor(EmployeesEditor);

            GroupsEditor = new LocationGroupsVM(info);
            AddChildEditor(GroupsEditor);

            AttachmentsEditor = new LocationAttachmentsVM(info);
            AddChildEditor(AttachmentsEditor);

            QuantityMonitorsEditor = new LocationsToolQuantityMonitorEditorVM(info);
            AddChildEditor(QuantityMonitorsEditor);
        }

        public LocationIdCardVM IdCard { get; }

        public LocationInfoEditorVM InfoEditor { get; }

        public LocationConfigEditorVM ConfigEditor { get; }

        public LocationAuditTypesEditorVM AuditTypesEditor { get; }

        public LocationEmployeesVM EmployeesEditor { get; }

        public LocationGroupsVM GroupsEditor { get; }

        public LocationAttachmentsVM AttachmentsEditor { get; }

        public LocationsToolQuantityMonitorEditorVM QuantityMonitorsEditor { get; }

        public override void SelectedObjectChanged(IScreenObject newSelection)
        {
            AttachmentsEditor.SelectedObjectChanged((newSelection as LocationTreeNode)?.Location);
            base.SelectedObjectChanged(newSelection);
        }

        /// <summary>
        /// A location's permissions are those held at the location itself.
        /// </summary>
        protected override int GetLocationIdForNewSelection(IScreenObject newSelection) => newSelection.Id;

        public override bool CanAddRemoveSelectedItem()
        {
            return mPermissions != null && mPermissions[(int)Permissions.CreateLocationsChild];
        }

        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            var update = new WcfLocationUpdate
            {
                Location = InfoEditor.Location.Location,
                ParentId = InfoEditor.NewLocationParentId,
                Configuration = ConfigEditor.GetUpdateData(),
                AuditTypeIds = AuditTypesEditor.GetUpdateData(),
                EmployeeProfiles = EmployeesEditor.GetUpdateData(),
                GroupProfiles = GroupsEditor.GetUpdateData(),
                ToolQuantityMonitors = QuantityMonitorsEditor.GetUpdate()
            };
            callback(MakeUpdater(update));
        }

        /// <summary>
        /// Delete and restore only flip Deactivated.
        /// </summary>
        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            WcfLocation location = InfoEditor.Location.Location;
            location.Deactivated = !restore;
            return MakeUpdater(new WcfLocationUpdate { Location = location });
        }

        private LocationGuiUpdater MakeUpdater(WcfLocationUpdate update)
        {
            return new LocationGuiUpdater(update, Info.GuiType.IsDevice(), Info.UserDefinedFieldCache, Info.EventInfo?.DeviceLocationId ?? -2);
        }

        /// <summary>
        /// The new location goes under the selected one, which must be able to hold locations; the
        /// user picks its type among those that may stand under it.
        /// </summary>
        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            WcfLocation parent = null;
            if (previouslySelectedItemId.HasValue)
            {
                using (DbConnection dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
                {
                    dbConnection.Open();
                    parent = new WcfLocationGetter(dbConnection).GetByPrimaryKey(previouslySelectedItemId.Value);
                }
            }
            if (parent == null || parent.LocationType.IsLeafOnly())
            {
                new MessageOverlayVM(GUIStrings.NoSubLocations, Info).Launch();
                OnCreateNewResult(false);
                return;
            }

            var choices = new[] { LocationTypes.OrgLocation, LocationTypes.WorkLocation, LocationTypes.ToolCribSub }
                .Where(type => type.IsParentTypeValid(parent.LocationType))
                .Select(type => new ScreenObjectSelectorDisplay(
                    new NameId((int)type, TypeDescriptor.GetConverter(typeof(LocationTypes)).ConvertToString(null, CultureInfo.CurrentUICulture, type)),
                    x => OnNewLocationTypePicked(type, parent.Id, OnCreateNewResult), hasName: true));
            new DialogMultiButtonVM(Info, GUIStrings.Location, choices, abortAction: () => OnCreateNewResult(false)).Launch();
        }

        private void OnNewLocationTypePicked(LocationTypes type, int parentId, Action<bool> OnCreateNewResult)
        {
            CreateNewItem(parentId, (homeLocationId, permissions) =>
            {
                foreach (IObjectEditorSubUI child in ChildEditors)
                {
                    if (child is ILocationChildEditor locationChild)
                    {
                        locationChild.CreateNew(type, homeLocationId, permissions);
                    }
                    else
                    {
                        child.CreateNew(homeLocationId, permissions);
                    }
                }
            });
            OnCreateNewResult(true);
        }
    }
}
