/*
 * Base for sub-editors that show user defined fields for one target table. It loads the field
 * definitions from the shared cache and wraps them in a display container. A property change on
 * that container marks the editor as changed. A cache refresh event rebuilds the container, asks
 * the subclass to reload its item, and raises ConflictingUpdate if edits were pending. Dispose
 * drops the event subscription and the container's handler.
 */
using Common;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlGUI.UserDefinedFields;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.AdminClient
{
    public abstract class AbstractSubEditorWithUdfs : NotifyPropertyChangedBase, IObjectEditorSubUI, IDisposable
    {
        protected readonly IDisplayManagerInfo mInfo;

        public event Action Changed;
        public event Action ConflictingUpdate;

        /// <summary>
        /// Only ChangedHandler sets this to true; nothing in this class sets it back to false.
        /// </summary>
        protected bool mIsChanged;

        public abstract void ChangeSelection(int id, bool[] permissions);

        public abstract void CreateNew(int homeLocationId, bool[] permissions);

        protected virtual void OnConflictingUpdate(string logMessage)
        {
            Log.Write(Log.Type.EventLog, logMessage);
            ConflictingUpdate?.Invoke();
        }

        public UdfDisplayContainer UserDefinedFieldInfo { get; set; }

        /// <summary>
        /// GetUdfIndecesArray and GetUdfDefaultsForNewObject both build their arrays from this
        /// list, so position i in each array refers to the same field.
        /// </summary>
        protected List<WcfUserDefinedField> mUdfFieldInfo;

        protected readonly UserDefinedFieldTargets mTargetTable;

        protected abstract void RefreshCurrentItem();

        public int[] GetUdfIndecesArray()
        {
            return mUdfFieldInfo.Select(u => u.ID).ToArray();
        }

        protected AbstractSubEditorWithUdfs(IDisplayManagerInfo info, UserDefinedFieldTargets targetTable)
        {
            mInfo = info;
            mTargetTable = targetTable;
            // This call reads mTargetTable, so it must follow that assignment. It also has to run
            // before the subscription below, so UserDefinedFieldInfo exists when the first refresh
            // event arrives.
            RefreshUserDefinedFieldsCachedInfo();
            // Runs on the UI thread, so OnUserDefinedFieldUpdated cannot race with UI edits.
            mInfo.EventManager.GetEvent<UserDefinedFieldCacheRefreshEvent>().Subscribe(OnUserDefinedFieldUpdated, ThreadOption.UIThread, true);
        }

        public virtual void Dispose()
        {
            // The subscription was made with keepSubscriberReferenceAlive set to true. Without
            // this unsubscribe, the event would keep the editor alive and keep calling it.
            mInfo.EventManager.GetEvent<UserDefinedFieldCacheRefreshEvent>().Unsubscribe(OnUserDefinedFieldUpdated);
            RemovePropertyChangeHandler(UserDefinedFieldInfo);
            UserDefinedFieldInfo.Dispose();
        }

        void OnUserDefinedFieldUpdated(int a)
        {
            // The flag is read before the refresh because the subclass's RefreshCurrentItem can
            // change mIsChanged.
            var hasUnsavedChanges = mIsChanged;
            RefreshUserDefinedFieldsCachedInfo();
            // The cache must be rebuilt first, so the reloaded item fills the new container and
            // not the disposed one.
            RefreshCurrentItem();
            OnPropertyChanged(nameof(UserDefinedFieldInfo));
            if (hasUnsavedChanges)
            {
                OnConflictingUpdate($"User Defined Field Updated with IsChanged set.");
            }
        }

        protected virtual void ChangedHandler()
        {
            // Changed is raised only on the first change. Later changes stay silent until
            // mIsChanged is cleared.
            if (!mIsChanged)
            {
                mIsChanged = true;
                Changed?.Invoke();
            }
        }

        protected void RefreshUserDefinedFieldsCachedInfo()
        {
            // On the constructor's call the container is still null. After that, the old container
            // is detached and disposed, so it no longer drives ChangedHandler.
            if (UserDefinedFieldInfo != null)
            {
                RemovePropertyChangeHandler(UserDefinedFieldInfo);
                UserDefinedFieldInfo.Dispose();
            }
            mUdfFieldInfo = mInfo.UserDefinedFieldCache.GetUserDefinedFieldCache(mTargetTable);
            UserDefinedFieldInfo = new UdfDisplayContainer(mUdfFieldInfo);
            AddPropertyChangeHandler(UserDefinedFieldInfo, ChangedHandler);
        }

        protected void RefreshUserDefinedFieldDataForSelectedObject(object[] udfData)
        {
            UserDefinedFieldInfo.Refresh(udfData);
        }

        protected object[] GetUdfDefaultsForNewObject()
        {
            return mUdfFieldInfo.Select(udf => udf.GetDefaultValue()).ToArray();
        }
    }
}
