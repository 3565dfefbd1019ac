using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.Update;
using ToolControlGUI.Locations;
using ToolControlGUI.LocationGenerics;
using ToolControlGUI.Shared.Importers;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.Importer
{
    class LocationGetter : AbstractToolImporterGetter
    {
        private readonly int mDeviceLocationId;
        private readonly WcfLocation mDeviceLocation;
        private readonly List<LocationTreeDisplay> mDeviceLocationChildren;
        private readonly bool mCanAddLocations;
        private bool mCreateAllLocations;
        private int mColumnIndex;

        private readonly bool mCanAddLocationGenerics;
        private readonly List<WcfLocationGeneric> mLocationGenerics;

        public LocationGetter(IDisplayManagerInfo info, DbConnection dbConnection, int deviceLocationId, bool createWithoutPrompts = false)
            : base(info, createWithoutPrompts)
        {
            mDeviceLocationId = deviceLocationId;
            mDeviceLocation = new ToolControlDatabase.Getters.WcfLocationGetter(dbConnection).GetByPrimaryKey(mDeviceLocationId);
            LocationTreeDb locationTreeDb = new LocationTreeDb(dbConnection);
            mDeviceLocationChildren = locationTreeDb.GetLocationTreeDisplay(mDeviceLocationId, false);

            LocationGenericDb locationGenericDb = new LocationGenericDb(dbConnection, false);
            mLocationGenerics = locationGenericDb.GetListOfAll(LocationGenericTypes.LocationTemplate);
            // With createWithoutPrompts the permission check is skipped entirely.
            mCanAddLocations = createWithoutPrompts || locationTreeDb.PermissionCheck(info.CurrentEmployee.Id, mDeviceLocationId, Permissions.Keywords | Permissions.CreateLocations | Permissions.CreateLocationsChild);
            mCanAddLocationGenerics = createWithoutPrompts || locationTreeDb.PermissionCheck(info.CurrentEmployee.Id, mDeviceLocationId, Permissions.CreatePermissions | Permissions.CreateLocationGenerics);
        }

        public void Restart(NameId[] mappedColumns)
        {
            // The "create all" choice lasts only for one import run. It is reset here and always
            // starts true when prompts are off.
            mCreateAllLocations = mCreateWithoutPrompts;
            mColumnIndex = FindMappedColumn((int)ToolImportMappableFields.Location, mappedColumns);
        }

        /// <summary>
        /// Get location Id, creating or adding extra sub-locations as needed. 
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        /// <exception cref="ToolControlValidationException"></exception>
        public int GetHomeLocationId(DataRow row)
        {
            // If no valid column, then use the device location
            if (mColumnIndex < 0)
            {
                return mDeviceLocationId;
            }
            string locationName = ImporterHelpers.GetString(row, mColumnIndex);

            // If file field is empty, use the device location
            if (string.IsNullOrWhiteSpace(locationName))
            {
                return mDeviceLocationId;
            }

            // Break that down into the path hierarchy
            List<string> locations = GetPathElements(locationName);

            // Remove the device location, if given
            if (mDeviceLocation.Name.Equals(locations[0], StringComparison.InvariantCultureIgnoreCase))
            {
                locations.RemoveAt(0);
            }
            bool createThisLocation = false;
            int homeLocationId = mDeviceLocationId;

            // Path the children of the device location to find any given sub locations so we can get to the final location in the path
            foreach (string subPath in locations)
            {
                // Matching on ParentId as well as name keeps equal names under different parents
                // apart, so each element is looked up only under the location found so far.
                LocationTreeDisplay treeItem = mDeviceLocationChildren.FirstOrDefault(lc => lc.ParentId == homeLocationId
                    && subPath.Equals(lc.Name, StringComparison.InvariantCultureIgnoreCase));

                // If we didn't find a path, we'll have to create some
                if (treeItem == null)
                {
                    // Prompt only once per path. After the user picks "this one",
                    // createThisLocation skips the prompt for the rest of this path's missing
                    // levels, and "all" skips it for every later row.
                    if (!createThisLocation && !mCreateAllLocations)
                    {
                        CreatePromptAllOrSingle(GUIStrings.Location, locationName, () => mCreateAllLocations = true, () => createThisLocation = true, ConditionLocations.HomeLocationId);
                    }

                    // If we don't have permission, throw an exception
                    if (!mCanAddLocations)
                    {
                        throw new ToolControlValidationException(ConditionLocations.HomeLocationId, new List<ValidationError>()
                        {
                            new ValidationError(-1, ValidationErrorTypes.UserNotAuthorized, FieldTypes.Database, mDeviceLocationId.ToString(), GUIStrings.Create + ": " + locationName)
                        });
                    }

                    // Create and save the new location in the database
                    LocationGuiUpdater locationUpdater = new LocationGuiUpdater(new WcfLocationUpdate()
                    {
                        ParentId = homeLocationId,
                        Location = new WcfLocation(LocationTypes.ToolCribSub)
                        {
                            Name = subPath
                        }
                    }, false, mInfo.UserDefinedFieldCache);
                    locationUpdater.Execute(mInfo);

                    // Add this new location to the cache tree displays and move down the path to the child created
                    mDeviceLocationChildren.Add(new LocationTreeDisplay(locationUpdater.Update.Location, locationUpdater.Update.ParentId.Value));
                    homeLocationId = locationUpdater.Update.Location.Id;
                }
                else
                {
                    // This location already exists, so just move on
                    homeLocationId = treeItem.Id;
                }
            }
            // We've gone through the complete path, so return the Id of the last location
            return homeLocationId;
        }

        /// <summary>
        /// Get a location generic, which has no hierarchy. So it must be unique and only has one name.
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        /// <exception cref="ToolControlValidationException"></exception>
        public int? GetLocationGenericId(DataRow row, int parentHomeLocationId)
        {
            // Get value, return nothing because it's optional
            string name = GetOptionalStringField(row, mColumnIndex);

            // A name that spells out the home location path is the path itself, not a separate
            // named location, so no generic is looked up or created for it.
            if (string.IsNullOrEmpty(name) || IsSameLocationPath(parentHomeLocationId, name))
            {
                return null;
            }

            // Uses the same column and the same "create all" flag as the home location, so one
            // answer to the prompt covers both kinds of location.
            return GetWithCreatePrompt(row, mColumnIndex, mLocationGenerics, mCreateAllLocations, GUIStrings.Location, () => mCreateAllLocations = true,
                mCanAddLocationGenerics, item =>
                {
                    // Create and save the location generic in the database
                    LocationGenericGuiUpdater locationGenericUpdater = new LocationGenericGuiUpdater(new WcfLocationGeneric(-1, item, LocationGenericTypes.LocationTemplate));
                    locationGenericUpdater.Execute(mInfo);

                    return locationGenericUpdater.Update;
                }, ConditionLocations.LocationGenericId);
        }

        private bool IsSameLocationPath(int locationA_Id, string locationB_Path)
        {
            List<string> locationBList = GetPathElements(locationB_Path);
            int? locationA_CurrentElementId = locationA_Id;
            // Walks the path from its last element upward while following ParentId links from the
            // given location, so each path element is matched against the ancestor at the same
            // depth. For "Dev/A/B" and location B, B and A are checked against the cache, then
            // "Dev" against the device location's display name.
            for (int i = locationBList.Count - 1; i >= 0; i--)
            {
                string locationA_Name;
                // The device location is not in the children cache, so its name comes from
                // mDeviceLocation and the walk stops here by clearing the current id.
                if (locationA_CurrentElementId == mDeviceLocationId)
                {
                    locationA_Name = mDeviceLocation.DisplayName;
                    locationA_CurrentElementId = null;
                }
                else
                {
                    LocationTreeDisplay treeItem = mDeviceLocationChildren.FirstOrDefault(lc => lc.Id == locationA_CurrentElementId);
                    // A location missing from the cache leaves the name null, which counts as a
                    // mismatch below.
                    locationA_Name = treeItem?.DisplayName;
                    locationA_CurrentElementId = treeItem?.ParentId;
                }
                if (!(locationA_Name?.Equals(locationBList[i], StringComparison.OrdinalIgnoreCase) ?? false))
                {
                    return false;
                }
            }

            // True only when the walk ran out of path at the device location or reached it
            // exactly. A path that matches a deeper tail of the tree but stops short of the device
            // location is still treated as the same path.
            return locationA_CurrentElementId == null || locationA_CurrentElementId == mDeviceLocationId;
        }

        private List<string> GetPathElements(string path)
        {
            // A leading, trailing or doubled '/' produces an empty element, which is then looked
            // up or created like any other name.
            return path.Split(new char[] { '/' }).Select(l => l.Trim()).ToList();
        }
    }
}
