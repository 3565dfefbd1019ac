/*
 * Chooses how a pocket change is applied and returns it as a deferred Action: the local updater
 * when the local location id equals the device location id, otherwise the remote service updater.
 * Nothing runs until the Action is invoked.
 */
using System;
using ToolControlSystem.Wcf;


namespace ToolControlGUI.Tools.Pockets
{
    public static class PocketChangeUpdaterFactory
    {
        public static Action GetUpdater(IDisplayManagerInfo info, WcfPocket update, int deviceLocationId, int? localLocationId = null)
        {
            // A null localLocationId never equals an int, so the default always takes the remote
            // path.
            if (localLocationId == deviceLocationId)
                return () =>
                {
                    // info.CurrentEmployee is read when the Action runs, not when it is created.
                    new PocketChangeLocalUpdater(update).Execute(info.CurrentEmployee.Id, info.EventManager, info.DbConnectionString, saveEventLogs: true);
                };

            return () =>
            {
                new PocketChangeRemoteUpdater(update, deviceLocationId).Execute(info);
            };
        }
    }
}
