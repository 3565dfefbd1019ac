/*
 * Builds and applies location sync data for the subtree under a device location.
 * GetSubLocationSyncInfo packages each child location with its parent id and full record for
 * sending to the service. RemapSubLocations takes the remaps that come back and renumbers local
 * locations to the ids the service assigned. If another local location already holds a target id,
 * it is first moved to a free id.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.Update;
using ToolControlSystem;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.ServiceInterface
{
    public class DeviceSubLocationSyncer
    {
        public WcfDeviceSubLocationSyncInfo GetSubLocationSyncInfo(DbConnection dbConnection, int locationId)
        {
            var ltd = new LocationTreeDb(dbConnection);
            var locationIds = ltd.GetListOfChildrenIds(locationId);
            // With no children the method returns null rather than an empty list, so callers must
            // check for null.
            if (locationIds.Count == 0)
                return null;

            var ssi = new WcfDeviceSubLocationSyncInfo();
            var remaps = new List<WcfDeviceLocationSyncInfo>();

            var ld = new LocationDb(dbConnection, false);
            foreach (var lid in locationIds)
            {
                // The parent id is looked up once and placed both in the local sync record and in
                // the update sent to the service.
                var parentId = ld.GetParentLocation(lid).Id;
                var remap = new WcfDeviceLocationSyncInfo {
                    LocalLocationId = lid,
                    LocalParentId = parentId,
                    LocationUpdate = new WcfLocationUpdate {
                        Location = ld.GetById(lid),
                        ParentId = parentId
                    }
                };

                remaps.Add(remap);
            }

            ssi.LocationId = locationId;
            ssi.SubLocations = remaps;

            return ssi;
        }

        // requires that the connection be open
        public void RemapSubLocations(DbConnection dbConnection, List<WcfDeviceLocationSyncInfo> remaps)
        {
            var ld = new LocationDb(dbConnection, false);
            var pljp = new DevicePreServiceJoinPrepper();

            foreach (var remap in remaps)
            {
                var oldId = remap.LocalLocationId;
                var newLocationId = remap.LocationUpdate.Location.Id;
                // When the service kept the same id, that location needs no renumbering.
                if (oldId != newLocationId)
                {
                    // need to get rid of the old location first
                    if (ld.GetById(newLocationId) != null)
                    {
                        // if there's a location there, move it out
                        var id = ld.GetNextAvailableId();
                        // Example: a remap moves local 5 to service id 8, but local 8 exists.
                        // Location 8 is moved to the next free id, say 12, and only then is 5
                        // moved to 8.
                        pljp.LocationRemap(dbConnection, newLocationId, id);

                        // update any remaps that need remapping, too
                        var remap3 = remaps.FirstOrDefault(r => r.LocalLocationId == newLocationId);
                        if (remap3 != null)
                            remap3.LocalLocationId = id; // keeping the location sync info in sync with the remap
                    }

                    // This runs only after the target id is known to be free.
                    pljp.LocationRemap(dbConnection, oldId, newLocationId);
                }
            }
        }
    }
}
