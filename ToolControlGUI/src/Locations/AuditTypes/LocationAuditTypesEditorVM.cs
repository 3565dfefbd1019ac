/*
 * Edits which audit types are assigned directly to a location and lists those it inherits.
 * ChangeSelection and CreateNew read assignments from the database. Inherited assignments become
 * display entries in InheritedTypes, and direct ones preselect AuditTypesFilter. GetUpdateData
 * returns the selected ids only after the filter has changed. RefreshCanEditInfo combines two
 * things: whether the location type accepts direct assignments, and the permission for that type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Data.Common;

using ToolControlSystem;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using ToolControlSystem.DisplayClasses;

using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;

using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorLists;



namespace ToolControlGUI.Locations.AuditTypes
{
    /// <summary>
    /// Provides an editor for the location and default audit requirements for the audit types.
    /// </summary>
    public class LocationAuditTypesEditorVM : AbstractDataErrorInfoProvider, IObjectEditorSubUI, IDisposable, ILocationChildEditor
    {
        private readonly IDisplayManagerInfo mInfo;

        public event System.Action Changed;
        public event System.Action ConflictingUpdate;

        /// <summary>
        /// Each entry holds an audit type id and its name, followed by its grouped sources in
        /// parentheses.
        /// </summary>
        public ObservableCollectionRange<NameId> InheritedTypes { get; private set; }
        public AbstractComboBoxFilterVM AuditTypesFilter { get; }

        //---------------------------------------------------------------------------
        private bool mCanEditInfo;

        /// <summary>
        /// If the user has permission to edit or change the status of this audit type
        /// </summary>
        public bool CanEditInfo
        {
            get => mCanEditInfo;
            private set
            {
                if (mCanEditInfo != value)
                {
                    mCanEditInfo = value;
                    OnPropertyChanged();
                }
            }
        }

        //---------------------------------------------------------------------------
        private bool mLocationTypeSupported;

        /// <summary>
        /// True when the current location type accepts direct audit assignments; CanEditInfo can
        /// only be true when this is true.
        /// </summary>
        public bool LocationTypeSupported
        {
            get => mLocationTypeSupported;
            private set
            {
                if (mLocationTypeSupported != value)
                {
                    mLocationTypeSupported = value;
                    OnPropertyChanged();
                }
            }
        }

        public LocationAuditTypesEditorVM(IDisplayManagerInfo info)
        {
            mInfo = info;

            // The collection is created through ThreadHelper's UI-thread launcher rather than on
            // the calling thread.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(
                () => InheritedTypes = new ObservableCollectionRange<NameId>());

            // Changed is invoked without a null check, so a handler must be subscribed before the
            // filter reports a change.
            AuditTypesFilter = new AuditTypesFilterVM(
                mInfo,
                () => Changed.Invoke());

        }
        public void Dispose()
        {
        }

        #region Public Methods
        /// <summary>
        /// Gets the ids of the audit types directly assigned to the location, or null when unchanged
        /// </summary>
        public List<int> GetUpdateData()
        {
            // Null means "leave assignments as they are", while an empty list means the filter was
            // changed and every entry was deselected.
            if (!AuditTypesFilter.IsChanged)
            {
                return null;
            }

            return AuditTypesFilter.SelectedItems.Select(i => i.Id).ToList();
        }

        public void ChangeSelection(int id, bool[] permissions)
        {
            // Clearing first stops the previous location's direct selection from carrying over.
            // For ids of -1 or below, only the inherited list is cleared, and CanEditInfo and
            // LocationTypeSupported keep their earlier values.
            AuditTypesFilter.Clear();

            if (id <= -1)
            {
                InheritedTypes.Clear();
                return;
            }
            
            WcfLocation location;
            List<NameId> inherited;
            List<int> direct;

            using (DbConnection dbCon = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbCon.Open();

                location = new WcfLocationGetter(dbCon).GetByPrimaryKey(id);

                AuditTypesLocationsDb auditTypesLocationUpdater = new AuditTypesLocationsDb(dbCon);
                // Groups the inherited rows by audit type id, and joins the ToString of each row
                // in a group inside parentheses after the type's name. Each id must exist in
                // AuditTypesFilter.Items, because First throws otherwise.
                inherited = auditTypesLocationUpdater
                    .GetAuditTypeIdsForLocation_Inherited(id)
                    .GroupBy(t => t.Id)
                    .Select(g => new NameId(g.Key, AuditTypesFilter.Items.First(i => i.Id == g.Key).DisplayName + " (" + string.Join(", ", g) + ")"))
                    .ToList();
                direct = auditTypesLocationUpdater.GetAuditTypesForLocation_Direct(id);
            }

            // The displayed lists are updated after the connection has been disposed.
            InheritedTypes.ClearAndAddRange(inherited);
            AuditTypesFilter.Preselect(direct, false);
            RefreshCanEditInfo(location.LocationType, permissions);
        }

        /// <summary>
        /// The location type is required to work out editability, so callers must use the overload
        /// that takes it.
        /// </summary>
        public void CreateNew(int homeLocationId, bool[] permissions) 
            => throw new NotSupportedException("CreateNew requires LocationTypes parameter, use that method instead");

        /// <summary>
        /// A new location has no assignments of its own, so every assignment of its home location
        /// is shown as inherited and the filter stays empty.
        /// </summary>
        public void CreateNew(LocationTypes type, int homeLocationId, bool[] permissions)
        {
            AuditTypesFilter.Clear();

            List<NameId> inherited;

            using (DbConnection dbCon = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbCon.Open();

                inherited = new AuditTypesLocationsDb(dbCon)
                    .GetAuditTypeIdsForLocation_All(homeLocationId)
                    .GroupBy(t => t.Id)
                    .Select(g => new NameId(g.Key, AuditTypesFilter.Items.First(i => i.Id == g.Key).DisplayName + " (" + string.Join(", ", g) + ")"))
                    .ToList();
            }

            InheritedTypes.ClearAndAddRange(inherited);
            RefreshCanEditInfo(type, permissions);
        }

        #endregion Public Methods

        #region Non-Public Methods
        private void RefreshCanEditInfo(LocationTypes type, bool[] permissions)
        {
            LocationTypeSupported = SupportsDirectAuditAssignments(type);
            // The && short-circuits, so types that return false from
            // SupportsDirectAuditAssignments never reach GetCanEditInfoPermission. WorkLocation,
            // for example, is not listed there and would reach its throwing default.
            CanEditInfo = LocationTypeSupported && GetCanEditInfoPermission(type, permissions);
        }

        /// <summary>
        /// Indexes permissions directly, so the array must be non-null and long enough. Reader
        /// types always return false.
        /// </summary>
        public static bool GetCanEditInfoPermission(LocationTypes type, bool[] permissions)
        {
            switch (type)
            {
                case LocationTypes.Building:
                    return (permissions[(int)Permissions.CAN_SET_BLDG_FLR_SECT_DD_PRFXS]);

                case LocationTypes.Cart:
                case LocationTypes.Drawer:
                case LocationTypes.Workstation:
                case LocationTypes.Storeroom:
                    return (permissions[(int)Permissions.EditLocation]);

                case LocationTypes.Toolboard:
                    return (permissions[(int)Permissions.CAN_MODIFY_TOOBOARD]);

                case LocationTypes.Reader:
                case LocationTypes.ReaderGroup:
                    //No authentication involved
                    return false;

                case LocationTypes.OrgLocation:
                case LocationTypes.OpticalToolBox:
                case LocationTypes.RfidCabinet:
                case LocationTypes.ToolCrib:
                case LocationTypes.ToolKiosk:
                case LocationTypes.Portal:
                    return permissions[(int)type.GetCanEditInfoPermission()];

                default:
                    throw new NotImplementedException($"Location type {type} not implemented");
            }
        }

        /// <summary>
        /// Storeroom, Reader, ReaderGroup, work locations and tool crib sub-locations cannot hold
        /// direct audit assignments. Any unlisted
        /// type throws NotImplementedException.
        /// </summary>
        public static bool SupportsDirectAuditAssignments(LocationTypes type)
        {
            switch (type)
            {
                case LocationTypes.Building:
                case LocationTypes.Toolboard:
                case LocationTypes.Cart:
                case LocationTypes.Drawer:
                case LocationTypes.Workstation:
                case LocationTypes.OrgLocation:
                case LocationTypes.OpticalToolBox:
                case LocationTypes.RfidCabinet:
                case LocationTypes.ToolCrib:
                case LocationTypes.ToolKiosk:
                case LocationTypes.Portal:
                    return true;

                //Not supported
                case LocationTypes.Reader:
                case LocationTypes.ReaderGroup:
                    return false;

                // Storeroom is listed in GetCanEditInfoPermission too, but RefreshCanEditInfo
                // never reaches that case because this returns false first.
                case LocationTypes.Storeroom:
                case LocationTypes.WorkLocation:
                case LocationTypes.ToolCribSub:
                    return false;

                default:
                    throw new NotImplementedException($"Location type {type} not implemented");
            }
        }
        #endregion Non-Public Methods
    }
}
