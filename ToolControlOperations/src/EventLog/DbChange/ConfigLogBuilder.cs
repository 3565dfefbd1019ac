/*
 * Turns configuration changes at a location into WcfEventLog records for the event log. Each
 * static method fills the same core fields: action, event time, acting employee, location and
 * parent location. The methods differ only in which LogActions value they pick and what they put
 * in Data. On/off settings choose between two actions from the new value and set no Data. Valued
 * settings hand the old and new values to EventLog.FormatDataFieldForChange. One method returns a
 * list of up to two records. The methods share no state and only build objects; nothing here
 * stores or sends them.
 */
using System;
using System.Collections.Generic;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange
{
    /// <summary>
    /// Builder class to create individual <see cref="ToolControlSystem.Wcf.WcfEventLog"/> records that correspond to given system config options.
    /// </summary>
    public static class ConfigLogBuilder
    {
        #region LocalFileServerChanged

        /// <summary>
        /// Records a change of local file server for a location. The server ids go in
        /// DataIDWas/DataIDIs with DataType LocalFileServers, and the old and new paths go in Data.
        /// Either id may be null when no server was set before or after. A null eventTime is
        /// stamped with the current UTC time, as in every builder here.
        /// </summary>
        public static WcfEventLog LocalFileServerChanged(DateTime? eventTime, int employeeId, int locationId, int parentLocationId, int? localFileServerIdWas, int? localFileServerIdIs, string localFileServerPathWas, string localFileServerPathIs)
        {
            // Null ids pass straight into DataIDWas/DataIDIs. The paths are handed on unchanged,
            // so a null or empty path reaches FormatDataFieldForChange as is. No other builder in
            // this class sets DataType or the id pair.
            return new WcfEventLog
                   {
                       Action = LogActions.LocalFileServerSystemConfig,
                       EventTime = eventTime ?? DateTime.UtcNow,
                       EmployeeId = employeeId,
                       LocationSourceID = locationId,
                       ParentSourceID = parentLocationId,
                       DataType = EventLogDataTypes.LocalFileServers,
                       DataIDWas = localFileServerIdWas,
                       DataIDIs = localFileServerIdIs,
                       Data = EventLog.FormatDataFieldForChange(localFileServerPathWas, localFileServerPathIs)
                   };
        }

        #endregion

        #region ArchiveImageOpenSavedChanged

        /// <summary>
        /// The action itself records the new state: true gives ArchiveImageOpenSavedEnabled and
        /// false gives ArchiveImageOpenSavedDisabled. No old value is passed in or stored, so a
        /// call with an unchanged setting still yields an entry.
        /// </summary>
        public static WcfEventLog ArchiveImageOpenSavedChanged(DateTime? eventTime, int employeeId, int locationId, int parentLocationId, bool newValue)
        {
            return new WcfEventLog
                   {
                       Action = newValue ? LogActions.ArchiveImageOpenSavedEnabled : LogActions.ArchiveImageOpenSavedDisabled,
                       EventTime = eventTime ?? DateTime.UtcNow,
                       EmployeeId = employeeId,
                       LocationSourceID = locationId,
                       ParentSourceID = parentLocationId
                   };
        }

        #endregion

        #region ArchiveImageClosedSavedChanged

        /// <summary>
        /// This has the same shape as ArchiveImageOpenSavedChanged, choosing between
        /// ArchiveImageClosedSavedEnabled and ArchiveImageClosedSavedDisabled. Data, DataType and
        /// the id pair keep their defaults.
        /// </summary>
        public static WcfEventLog ArchiveImageClosedSavedChanged(DateTime? eventTime, int employeeId, int locationId, int parentLocationId, bool newValue)
        {
            return new WcfEventLog
                   {
                       Action = newValue ? LogActions.ArchiveImageClosedSavedEnabled : LogActions.ArchiveImageClosedSavedDisabled,
                       EventTime = eventTime ?? DateTime.UtcNow,
                       EmployeeId = employeeId,
                       LocationSourceID = locationId,
                       ParentSourceID = parentLocationId
                   };
        }

        #endregion

        #region RequireEmployeeSignatureChanged

        /// <summary>
        /// The builder gets no previous value, so it cannot tell a real change from a re-save. Each
        /// call yields exactly one entry, either RequireEmployeeSignatureEnabled or
        /// RequireEmployeeSignatureDisabled.
        /// </summary>
        public static WcfEventLog RequireEmployeeSignatureChanged(DateTime? eventTime, int employeeId, int locationId, int parentLocationId, bool newValue)
        {
            return new WcfEventLog
                   {
                       Action = newValue ? LogActions.RequireEmployeeSignatureEnabled : LogActions.RequireEmployeeSignatureDisabled,
                       EventTime = eventTime ?? DateTime.UtcNow,
                       EmployeeId = employeeId,
                       LocationSourceID = locationId,
                       ParentSourceID = parentLocationId
                   };
        }

        #endregion

        #region ReturnOthersToolPromptChanged

        /// <summary>
        /// This is a toggle entry like the others: true maps to ReturnOthersToolPromptEnabled and
        /// false to ReturnOthersToolPromptDisabled, and no Data is written.
        /// </summary>
        public static WcfEventLog ReturnOthersToolPromptChanged(DateTime? eventTime, int employeeId, int locationId, int parentLocationId, bool newValue)
        {
            return new WcfEventLog
                   {
                       Action = newValue ? LogActions.ReturnOthersToolPromptEnabled : LogActions.ReturnOthersToolPromptDisabled,
                       EventTime = eventTime ?? DateTime.UtcNow,
                       EmployeeId = employeeId,
                       LocationSourceID = locationId,
                       ParentSourceID = parentLocationId
                   };
        }

        #endregion

        #region InactivityTimeoutChanged

        /// <summary>
        /// The action is fixed, and both ints are turned into strings with ToString before
        /// formatting. For example, timeoutWas 300 and timeoutIs 600 hand "300" and "600" to
        /// FormatDataFieldForChange. No unit is attached, so the numbers carry whatever unit the
        /// caller's setting uses.
        /// </summary>
        public static WcfEventLog InactivityTimeoutChanged(DateTime? eventTime, int employeeId, int locationId, int parentLocationId, int timeoutWas, int timeoutIs)
        {
            return new WcfEventLog
                   {
                       Action = LogActions.ShutDownAfterInactivityTimeout,
                       EventTime = eventTime ?? DateTime.UtcNow,
                       EmployeeId = employeeId,
                       LocationSourceID = locationId,
                       ParentSourceID = parentLocationId,
                       Data = EventLog.FormatDataFieldForChange(timeoutWas.ToString(), timeoutIs.ToString())
                   };
        }

        #endregion

        #region DrawerOpenTimeoutChanged

        /// <summary>
        /// The behavior argument only selects which action the change is logged under; the behavior
        /// value itself is not written into the record. For example, behavior AudioWarning with
        /// timeouts 20 to 40 gives MessageAfterDrawerOpenLongerThanTimeout, with Data built from
        /// "20" and "40".
        /// </summary>
        public static WcfEventLog DrawerOpenTimeoutChanged(DateTime? eventTime, int employeeId, int locationId, int parentLocationId, int timeoutWas, int timeoutIs, DrawerOpenTimeoutBehavior behavior)
        {
            LogActions action;

            // AutoLock maps to the forced-closed message action. Every other
            // behaviour, including any value added to the enum later, falls through to the
            // open-longer-than-timeout action.
            switch (behavior)
            {
                case DrawerOpenTimeoutBehavior.AutoLock:
                    action = LogActions.MessageAfterDrawerForcedClosedTimeout;
                    break;

                case DrawerOpenTimeoutBehavior.AudioWarning:
                case DrawerOpenTimeoutBehavior.Disabled:
                default:
                    action = LogActions.MessageAfterDrawerOpenLongerThanTimeout;
                    break;
            }

            // Data holds the timeout pair whichever action was chosen. A reader must use the
            // action to know which drawer behavior the timeout applied to.
            return new WcfEventLog
                   {
                       Action = action,
                       EventTime = eventTime ?? DateTime.UtcNow,
                       EmployeeId = employeeId,
                       LocationSourceID = locationId,
                       ParentSourceID = parentLocationId,
                       Data = EventLog.FormatDataFieldForChange(timeoutWas.ToString(), timeoutIs.ToString())
                   };
        }

        #endregion

        #region CribSessionTimeoutChanged

        /// <summary>
        /// This logs under SessionTimeoutCribSchanged, converting the old and new ints with
        /// ToString exactly as the inactivity timeout does. Equal values still produce an entry.
        /// </summary>
        public static WcfEventLog CribSessionTimeoutChanged(DateTime? eventTime, int employeeId, int locationId, int parentLocationId, int timeoutWas, int timeoutIs)
        {
            return new WcfEventLog
                   {
                       Action = LogActions.SessionTimeoutCribSchanged,
                       EventTime = eventTime ?? DateTime.UtcNow,
                       EmployeeId = employeeId,
                       LocationSourceID = locationId,
                       ParentSourceID = parentLocationId,
                       Data = EventLog.FormatDataFieldForChange(timeoutWas.ToString(), timeoutIs.ToString())
                   };
        }

        #endregion

        #region AdminSessionTimeoutChanged

        /// <summary>
        /// This is the admin counterpart of the crib session timeout entry. It uses the same
        /// fields, with the action SessionTimeoutAdminChanged.
        /// </summary>
        public static WcfEventLog AdminSessionTimeoutChanged(DateTime? eventTime, int employeeId, int locationId, int parentLocationId, int timeoutWas, int timeoutIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.SessionTimeoutAdminChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
                Data = EventLog.FormatDataFieldForChange(timeoutWas.ToString(), timeoutIs.ToString())
            };
        }

        #endregion

        #region PortalSessionTimeoutChanged

        /// <summary>
        /// This is the portal counterpart, built the same way with SessionTimeoutPortalChanged.
        /// Swapping the argument order would invert the was/is values in Data without any error.
        /// </summary>
        public static WcfEventLog PortalSessionTimeoutChanged(DateTime? eventTime, int employeeId, int locationId, int parentLocationId, int timeoutWas, int timeoutIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.SessionTimeoutPortalChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
                Data = EventLog.FormatDataFieldForChange(timeoutWas.ToString(), timeoutIs.ToString())
            };
        }

        #endregion

        #region DrawerOpenTimeoutBehaviorChanged

        /// <summary>
        /// A behaviour change can yield zero, one or two entries: one for leaving the old behaviour
        /// and one for entering the new behaviour. Disabled counts as "no behaviour"
        /// and adds no entry on either side. For example, Disabled to
        /// AudioWarning yields only the SoundChimeWhenStayingOpenEnabled entry.
        /// Changing from Disabled to Disabled returns an empty list, not
        /// null.
        /// </summary>
        public static List<WcfEventLog> DrawerOpenTimeoutBehaviorChanged(DateTime? eventTime, int employeeId, int locationId, int parentLocationId, DrawerOpenTimeoutBehavior oldValue, DrawerOpenTimeoutBehavior newValue, int newTimeoutValue)
        {
            // Entries are appended in a fixed order: the one for leaving the old behavior first,
            // then the one for entering the new behavior. Callers relying on order can expect that
            // sequence.
            var ret = new List<WcfEventLog>();

            if (oldValue != DrawerOpenTimeoutBehavior.Disabled)
            {
                // Any behaviour other than AudioWarning and Disabled is
                // logged as Warn when turned off.
                var action = DrawerOpenTimeoutBehavior.AudioWarning == oldValue
                                 ? LogActions.SoundChimeWhenStayingOpenDisabled
                                 : LogActions.Warn;

                // The leaving entry carries no Data. Only the entering entry records the timeout.
                ret.Add( new WcfEventLog
                         {
                             Action = action,
                             EventTime = eventTime ?? DateTime.UtcNow,
                             EmployeeId = employeeId,
                             LocationSourceID = locationId,
                             ParentSourceID = parentLocationId
                         });
            }

            // For the new side, AudioWarning maps to SoundChimeWhenStayingOpenEnabled and any
            // other non-Disabled value, such as AutoLock, maps to WarnAfter. For example, AutoLock
            // to AudioWarning with timeout 30 yields Warn, then SoundChimeWhenStayingOpenEnabled
            // with Data "30". Old and new are not compared, so AutoLock to AutoLock still yields
            // two entries: Warn, then WarnAfter.
            if (newValue != DrawerOpenTimeoutBehavior.Disabled)
            {
                var action = DrawerOpenTimeoutBehavior.AudioWarning == newValue
                                 ? LogActions.SoundChimeWhenStayingOpenEnabled
                                 : LogActions.WarnAfter;

                // A null eventTime is resolved separately for each entry. Without a supplied time,
                // the two entries can carry slightly different UtcNow stamps.
                ret.Add(new WcfEventLog
                        {
                            Action = action,
                            EventTime = eventTime ?? DateTime.UtcNow,
                            EmployeeId = employeeId,
                            LocationSourceID = locationId,
                            ParentSourceID = parentLocationId,
                            Data = newTimeoutValue.ToString()
                        });
            }

            return ret;
        }

        #endregion

        #region DrawerOpenLegacyChanged

        /// <summary>
        /// True logs WarnAfter and false logs Warn, the same two actions used for a
        /// non-AudioWarning behavior in DrawerOpenTimeoutBehaviorChanged. Here, though, no timeout
        /// is placed in Data.
        /// </summary>
        public static WcfEventLog DrawerOpenLegacyChanged(DateTime? eventTime, int employeeId, int locationId, int parentLocationId, bool newValue)
        {
            return new WcfEventLog
                   {
                       Action = newValue ? LogActions.WarnAfter : LogActions.Warn,
                       EventTime = eventTime ?? DateTime.UtcNow,
                       EmployeeId = employeeId,
                       LocationSourceID = locationId,
                       ParentSourceID = parentLocationId
                   };
        }

        #endregion

        #region CompleteDrawerOpenForceChanged

        /// <summary>
        /// The two outcomes are distinct actions rather than an Enabled/Disabled pair. True gives
        /// ToolDrawerIsKeptOpenIfOcMsgInTransaction and false gives AllDrawerMessagesConfirmed, so
        /// a search for one action finds only one direction of the change.
        /// </summary>
        public static WcfEventLog CompleteDrawerOpenForceChanged(DateTime? eventTime, int employeeId, int locationId, int parentLocationId, bool newValue)
        {
            return new WcfEventLog
                   {
                       Action = newValue ? LogActions.ToolDrawerIsKeptOpenIfOcMsgInTransaction : LogActions.AllDrawerMessagesConfirmed,
                       EventTime = eventTime ?? DateTime.UtcNow,
                       EmployeeId = employeeId,
                       LocationSourceID = locationId,
                       ParentSourceID = parentLocationId
                   };
        }

        #endregion

        #region WorkOrderEntryEnabledChanged

        /// <summary>
        /// This is a plain toggle: true gives WorkOrderEntrySettingEnabled and false gives
        /// WorkOrderEntrySettingDisabled. No Data is set.
        /// </summary>
        public static WcfEventLog WorkOrderEntryEnabledChanged(DateTime? eventTime, int employeeId, int locationId, int parentLocationId, bool newValue)
        {
            return new WcfEventLog
                   {
                       Action = newValue ? LogActions.WorkOrderEntrySettingEnabled : LogActions.WorkOrderEntrySettingDisabled,
                       EventTime = eventTime ?? DateTime.UtcNow,
                       EmployeeId = employeeId,
                       LocationSourceID = locationId,
                       ParentSourceID = parentLocationId
                   };
        }

        #endregion

        #region LanguageChanged

        /// <summary>
        /// Language values pass through as given, with no mapping or trimming here. Identical old
        /// and new strings still yield an entry.
        /// </summary>
        public static WcfEventLog LanguageChanged(DateTime? eventTime, int employeeId, int locationId, int parentLocationId, string languageWas, string languageIs)
        {
            return new WcfEventLog
                   {
                       Action = LogActions.LanguageChanged,
                       EventTime = eventTime ?? DateTime.UtcNow,
                       EmployeeId = employeeId,
                       LocationSourceID = locationId,
                       ParentSourceID = parentLocationId,
                       Data = EventLog.FormatDataFieldForChange(languageWas, languageIs)
                   };
        }

        #endregion

        #region VerifyRequires2ndBadgeChanged

        /// <summary>
        /// True gives Verify2ndBadgeScanEnabled and false gives Verify2ndBadgeScanDisabled. Only
        /// the new state is recorded.
        /// </summary>
        public static WcfEventLog VerifyRequires2ndBadgeChanged(DateTime? eventTime, int employeeId, int locationId, int parentLocationId, bool newValue)
        {
            return new WcfEventLog
                   {
                       Action = newValue ? LogActions.Verify2ndBadgeScanEnabled : LogActions.Verify2ndBadgeScanDisabled,
                       EventTime = eventTime ?? DateTime.UtcNow,
                       EmployeeId = employeeId,
                       LocationSourceID = locationId,
                       ParentSourceID = parentLocationId
                   };
        }

        #endregion

        #region AudioAlertLevelChanged

        /// <summary>
        /// The alert is logged by the names the caller supplies, not by a numeric level. Any
        /// conversion from a level to a name happens before this call.
        /// </summary>
        public static WcfEventLog AudioAlertLevelChanged(DateTime? eventTime, int employeeId, int locationId, int parentLocationId, string audioAlertNameWas, string audioAlertNameIs)
        {
            return new WcfEventLog
                   {
                       Action = LogActions.AudioAlertLevelChanged,
                       EventTime = eventTime ?? DateTime.UtcNow,
                       EmployeeId = employeeId,
                       LocationSourceID = locationId,
                       ParentSourceID = parentLocationId,
                       Data = EventLog.FormatDataFieldForChange(audioAlertNameWas, audioAlertNameIs)
                   };
        }

        #endregion

        #region ArchiveImageQualityChanged

        /// <summary>
        /// Quality values arrive as strings and are formatted unchanged. Their wording in Data
        /// depends entirely on the caller.
        /// </summary>
        public static WcfEventLog ArchiveImageQualityChanged(DateTime? eventTime, int employeeId, int locationId, int parentLocationId, string archiveImageQualityWas, string archiveImageQualityIs)
        {
            return new WcfEventLog
                   {
                       Action = LogActions.ArchiveImageQualityConfigSettingChanged,
                       EventTime = eventTime ?? DateTime.UtcNow,
                       EmployeeId = employeeId,
                       LocationSourceID = locationId,
                       ParentSourceID = parentLocationId,
                       Data = EventLog.FormatDataFieldForChange(archiveImageQualityWas, archiveImageQualityIs)
                   };
        }

        #endregion

        #region LogOutAlertWarningChanged

        /// <summary>
        /// Only newValue decides the action, and any nonzero value, negatives included, counts as
        /// enabled. So 15 gives LogoutAlertDisplayWarningEnabled and 0 gives
        /// LogoutAlertDisplayWarningDisabled. Neither number is written into Data.
        /// </summary>
        public static WcfEventLog LogOutAlertWarningChanged(DateTime? eventTime, int employeeId, int locationId, int parentLocationId, int oldValue, int newValue)
        {
            return new WcfEventLog
                   {
                       Action = newValue != 0 ? LogActions.LogoutAlertDisplayWarningEnabled : LogActions.LogoutAlertDisplayWarningDisabled,
                       EventTime = eventTime ?? DateTime.UtcNow,
                       EmployeeId = employeeId,
                       LocationSourceID = locationId,
                       ParentSourceID = parentLocationId
                   };
        }

        #endregion

        #region IssuedToolLockOutChanged

        /// <summary>
        /// Lockout values arrive as strings, so any formatting of the amount happens before this
        /// call. The action is fixed whatever the values are.
        /// </summary>
        public static WcfEventLog IssuedToolLockOutChanged(DateTime? eventTime, int employeeId, int locationId, int parentLocationId, string lockoutWas, string lockoutIs)
        {
            return new WcfEventLog
                   {
                       Action = LogActions.IssuedToolLockoutAbsoluteTimeSecsChanged,
                       EventTime = eventTime ?? DateTime.UtcNow,
                       EmployeeId = employeeId,
                       LocationSourceID = locationId,
                       ParentSourceID = parentLocationId,
                       Data = EventLog.FormatDataFieldForChange(lockoutWas, lockoutIs)
                   };
        }

        #endregion

        #region CompleteCribSessionOnBadgeScanChanged

        /// <summary>
        /// True gives CompleteCribSessionOnBadgeScanEnabled and false gives
        /// CompleteCribSessionOnBadgeScanDisabled. The location fields are set exactly as in the
        /// other toggles.
        /// </summary>
        public static WcfEventLog CompleteCribSessionOnBadgeScanChanged(DateTime? eventTime, int employeeId, int locationId, int parentLocationId, bool newValue)
        {
            return new WcfEventLog
                   {
                       Action = newValue ? LogActions.CompleteCribSessionOnBadgeScanEnabled : LogActions.CompleteCribSessionOnBadgeScanDisabled,
                       EventTime = eventTime ?? DateTime.UtcNow,
                       EmployeeId = employeeId,
                       LocationSourceID = locationId,
                       ParentSourceID = parentLocationId
                   };
        }

        #endregion

        #region RequireKitLocationInspectionChanged

        /// <summary>
        /// The pair here is RequireKitInspectionOption and DoNotRequireKitInspectionOption, not
        /// Enabled/Disabled names. A search for this setting needs both actions.
        /// </summary>
        public static WcfEventLog RequireKitLocationInspectionChanged(DateTime? eventTime, int employeeId, int locationId, int parentLocationId, bool newValue)
        {
            return new WcfEventLog
            {
                Action = newValue ? LogActions.RequireKitInspectionOption : LogActions.DoNotRequireKitInspectionOption,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId
            };
        }

        #endregion

        #region SuppressWorkLocationsPromptChanged

        /// <summary>
        /// True gives ToolCribSuppressWorkLocationsPromptEnabled and false gives
        /// ToolCribSuppressWorkLocationsPromptDisabled. No Data is set.
        /// </summary>
        public static WcfEventLog SuppressWorkLocationsPromptChanged(DateTime? eventTime, int employeeId, int locationId, int parentLocationId, bool newValue)
        {
            return new WcfEventLog
            {
                Action = newValue ? LogActions.ToolCribSuppressWorkLocationsPromptEnabled : LogActions.ToolCribSuppressWorkLocationsPromptDisabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId
            };
        }

        #endregion

        #region ToolCribNoAttendantSessionsChanged

        /// <summary>
        /// This is the last toggle builder. True gives ToolCribNoAttendantSessionsOptionEnabled and
        /// false gives ToolCribNoAttendantSessionsOptionDisabled.
        /// </summary>
        public static WcfEventLog ToolCribNoAttendantSessionsChanged(DateTime? eventTime, int employeeId, int locationId, int parentLocationId, bool newValue)
        {
            return new WcfEventLog
            {
                Action = newValue ? LogActions.ToolCribNoAttendantSessionsOptionEnabled : LogActions.ToolCribNoAttendantSessionsOptionDisabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId
            };
        }

        #endregion
    }
}
