/*
 * Builds the updater for one leg of a transfer. It chooses local or remote by comparing an
 * optional local location id with the device location: when they are equal the database is updated
 * in this process, otherwise the service is called. A null local id never equals an int, so it
 * always gives the remote updater. Release updates carry the admin location, the employee and an
 * extra flag that is true for local and false for remote. Request updates carry only the
 * destination and allowIssuedChild.
 */
using System.Collections.Generic;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.ToolResponsibility
{
    public static class ToolResponsibilityUpdaterFactory
    {
        public static AbstractToolResponsibilityGuiUpdater GetReleaseUpdater(List<int> toolIds, int deviceLocationId, int adminLocationId,
                                                                             int transferringEmployeeId, bool allowIssuedChild,
                                                                             IUserDefinedFieldCacheProvider udfCache,
                                                                             int? localLocationId = null)
        {
            // Lifted int comparison: null against 5 is false and goes remote, while 5 against 5
            // goes local.
            if (localLocationId == deviceLocationId)
                return new ToolResponsibilityLocalUpdater(new WcfToolResponsibilityUpdate(toolIds, adminLocationId,
                                                          transferringEmployeeId, allowIssuedChild, true), deviceLocationId, udfCache);
            else
                return new ToolResponsibilityRemoteUpdater(new WcfToolResponsibilityUpdate(toolIds, adminLocationId,
                                                           transferringEmployeeId, allowIssuedChild, false), deviceLocationId, udfCache);
        }

        public static AbstractToolResponsibilityGuiUpdater GetRequestUpdater(List<int> toolIds, int destinationLocationId, int deviceLocationId,
                                                                             bool allowIssuedChild, IUserDefinedFieldCacheProvider udfCache,
                                                                             int? localLocationId = null)
        {
            // One update is built before the choice, so both branches send an identical request.
            WcfToolResponsibilityUpdate update = new WcfToolResponsibilityUpdate(toolIds, destinationLocationId, allowIssuedChild);
            if (localLocationId == deviceLocationId)
                return new ToolResponsibilityLocalUpdater(update, deviceLocationId, udfCache);
            else
                return new ToolResponsibilityRemoteUpdater(update, deviceLocationId, udfCache);
        }
    }
}
