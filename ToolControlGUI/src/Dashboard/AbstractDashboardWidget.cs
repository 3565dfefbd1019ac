/*
 * Base for dashboard widget view models, which receive a database connection from the caller on
 * each refresh and release their own resources in Dispose. Subclasses share the display info and
 * an optional location override.
 */
using Common;
using System;
using System.Data.Common;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Dashboard
{
    public abstract class AbstractDashboardWidget : NotifyPropertyChangedBase, IDashboardWidget, IDisposable
    {
        protected IDisplayManagerInfo mInfo;
        protected int? mCurrentLocationIdOverride;

        public abstract void Refresh(DbConnection dbConnection, IssuedToolTempDb issuedToolTemp);
        public abstract void Dispose();

        public virtual int ConfigId => 0;

        /// <summary>
        /// The override wins, then the display's current location. With neither set, the result is
        /// -1.
        /// </summary>
        protected int CurrentLocationId => mCurrentLocationIdOverride ?? mInfo.CurrentLocation?.Id ?? -1;

        protected AbstractDashboardWidget(IDisplayManagerInfo info, int? currentLocationIdOverride)
        {
            mInfo = info;
            mCurrentLocationIdOverride = currentLocationIdOverride;
        }

        /// <summary>
        /// Subclasses that need setup before being added override this. The base implementation
        /// throws.
        /// </summary>
        public virtual void LaunchConfiguration(bool isPersonalDashboard, Action<bool> callback)
        {
            throw new NotImplementedException();
        }
    }
}
