/*
 * Keeps the shared user-defined field cache current for the GUI. Each update event, received on a
 * background thread, triggers a cache reload. Every reload, whichever caller starts it, is
 * followed by a cache refresh event published with -1, so other views can reread the fields.
 * Dispose removes the subscription before the base cleanup.
 */
using Microsoft.Practices.Composite.Presentation.Events;
using System;
using Timer = System.Timers.Timer;
using ToolControlGUI.Shared;
using ToolControlDatabase.UserDefinedFields;

namespace ToolControlGUI.UserDefinedFields
{
    public class UserDefinedFieldCacheManager : UdfCacheManager
    {
        private readonly IDisplayManagerInfo mInfo;

        public UserDefinedFieldCacheManager(IDisplayManagerInfo info, bool delayInitialRefresh = false) : base(info.DbConnectionString, delayInitialRefresh)
        {
            mInfo = info;
            mInfo.EventManager.GetEvent<UserDefinedFieldUpdateEvent>().Subscribe(OnUserDefinedFieldUpdated, ThreadOption.BackgroundThread, true);
        }

        public override void Dispose()
        {
            mInfo.EventManager.GetEvent<UserDefinedFieldUpdateEvent>().Unsubscribe(OnUserDefinedFieldUpdated);
            base.Dispose();
        }

        private void OnUserDefinedFieldUpdated(int id)
        {
            RefreshCache();
        }

        public override void RefreshCache()
        {
            base.RefreshCache();
            mInfo?.EventManager.GetEvent<UserDefinedFieldCacheRefreshEvent>().Publish(-1);
        }
    }
}
