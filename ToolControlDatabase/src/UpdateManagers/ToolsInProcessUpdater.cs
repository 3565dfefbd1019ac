/*
 * Applies batches of tools-in-process records and tracking bags. ToolsInProcessUpdater.Validate
 * checks each update's tool identifiers and that each tracking id keeps a single location. Its
 * ManageUpdate does the following in order: it resolves or creates the bag named by the tag and
 * stamps that bag's tracking id onto every update; it then adds, updates or deletes each record
 * along with its process history; it moves the matching issued tool to the requested employee or
 * location; finally, when auto-create is on, it removes bags left without tools.
 * TrackingBagUpdater creates or deletes a single bag together with its tag and records the bag id
 * for logging. Neither class keeps recorded events.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using Common;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlDatabase.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.UpdateManagers
{
    public class ToolsInProcessUpdater : IDbUpdateManager
    {
        /// <summary>
        /// Records to apply. When a bag tag is given, ManageUpdate overwrites the TrackingID of
        /// each one.
        /// </summary>
        public readonly List<WcfToolInProcess> Updates;
        /// <summary>
        /// Tag of the bag that all updates are attached to. When it is null, each update keeps the
        /// TrackingID the caller supplied.
        /// </summary>
        private readonly string mBagTag;
        /// <summary>
        /// Optional callback that builds event logs from Updates. When it is null, LogChanges
        /// returns an empty list.
        /// </summary>
        private readonly Func<List<WcfToolInProcess>, LogInfo, List<WcfEventLog>> mLogGetter;

        public ToolsInProcessUpdater(List<WcfToolInProcess> updates, string bagTag,
            Func<List<WcfToolInProcess>, LogInfo, List<WcfEventLog>> logGetter, int? updateIssuedToEmployeeId,
            int? updateIssuedLocationId, bool clearIssuedLocationId, bool isDeleting)
        {
            Updates = updates;
            mBagTag = bagTag;
            mLogGetter = logGetter;
            UpdateIssuedToEmployeeId = updateIssuedToEmployeeId;
            UpdateIssuedLocationId = updateIssuedLocationId;
            ClearIssuedLocationId = clearIssuedLocationId;
            IsDeleting = isDeleting;
        }

        /// <summary>
        /// When set, the issued tool behind each update's ToolID is reassigned to this employee if
        /// it differs.
        /// </summary>
        public int? UpdateIssuedToEmployeeId { get; }

        public int? UpdateIssuedLocationId { get; }

        /// <summary>
        /// Takes precedence over UpdateIssuedLocationId. When true, the issued tool's location,
        /// generic id and work order are cleared instead of set.
        /// </summary>
        public bool ClearIssuedLocationId { get; }

        /// <summary>
        /// Makes ManageUpdate delete every update, and makes Validate require that each tool is
        /// already in process.
        /// </summary>
        public bool IsDeleting { get; }

        /// <summary>
        /// Filled by ManageUpdate with each issued tool it rewrote, so callers can read the list
        /// afterwards. The list is never cleared, so a second ManageUpdate call appends to it.
        /// </summary>
        public List<WcfIssuedTool> UpdatedIssuedTools { get; } = new List<WcfIssuedTool>();

        #region IDbUpdateManager
        public ConditionLocations ConditionLocation { get { return ConditionLocations.ToolsInProcess_Panel; } }

        /// <summary>
        /// A new empty list is built on each access, so anything added to the returned list is
        /// lost.
        /// </summary>
        public List<WcfEventLog> RecordedEvents { get { return new List<WcfEventLog>(); } }

        public string GetPreviousInfo()
        {
            return "(Empty)";
        }

        /// <summary>
        /// Multi-line text made of the bag tag, the IsDeleting flag, and one line for each update.
        /// </summary>
        public string GetUpdateInfo()
        {
            StringBuilder info = new StringBuilder();
            info.AppendLine("mBagTag=" + mBagTag);
            info.AppendLine(string.Format("{0}={1}", nameof(IsDeleting), IsDeleting));
            Updates.ForEach(pt => info.AppendLine(pt.LogInfo()));

            return info.ToString();
        }

        public string GetUpdateType()
        {
            return "ToolsInProcessUpdater";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return mLogGetter?.Invoke(Updates, logInfo) ?? new List<WcfEventLog>();
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            TagDb tagDb = new TagDb(logInfo.DbConnection);
            TrackingBagDb bagDb = new TrackingBagDb(logInfo.DbConnection);

            // An existing tag reuses its tracking id; an unknown tag gets a new bag and a tag
            // pointing to it. ValidateBagTag reports an existing tag without a TrackingID, so the
            // Value read here expects validation to have passed.
            if (mBagTag != null)
            {
                int trackingId;
                WcfTag bagWcfTag = tagDb.GetByTag(mBagTag);
                if (bagWcfTag != null)
                {
                    trackingId = bagWcfTag.TrackingID.Value;
                }
                else
                {
                    trackingId = bagDb.Add();
                    tagDb.Add(new WcfTag(mBagTag, null, null, null, trackingId));
                }

                // Every update gets the same tracking id, replacing whatever the caller supplied.
                Updates.ForEach(u => u.TrackingID = trackingId);
            }

            ToolsInProcessDb toolsInProcessDb = new ToolsInProcessDb(logInfo.DbConnection);
            ToolProcessHistoryDb historyDb = new ToolProcessHistoryDb(logInfo.DbConnection);
            IssuedToolDb issuedToolDb = new IssuedToolDb(logInfo.DbConnection);

            foreach (WcfToolInProcess update in Updates)
            {
                // Deleting removes the record and stamps LogTime as the completion time on the
                // record's active process history entries.
                if (IsDeleting)
                {
                    toolsInProcessDb.Delete(update);
                    historyDb.UpdateCompletionTimeByProcessIdForActiveProcesses(update.Id, logInfo.LogTime);
                }
                else if (update.Id <= 0)
                {
                    // An Id of zero or less marks a new record. historyDb.Add reads update.Id
                    // after toolsInProcessDb.Add, so the history row gets whatever Id the record
                    // holds once it has been added.
                    toolsInProcessDb.Add(update);
                    historyDb.Add(update.Id);
                }
                else
                {
                    toolsInProcessDb.Update(update);
                }

                // Only updates with a ToolID that is currently issued touch an issued tool.
                // Personal tools and unissued tools skip to the next update.
                if (!update.ToolID.HasValue) continue;

                WcfIssuedTool issuedTool = issuedToolDb.GetById(update.ToolID.Value);
                if (issuedTool == null) continue;

                bool changed = false;
                // Only a differing employee counts as a change, so an issued tool already matching
                // the request is not rewritten.
                if (UpdateIssuedToEmployeeId.HasValue && issuedTool.EmployeeId != UpdateIssuedToEmployeeId.Value)
                {
                    issuedTool.EmployeeId = UpdateIssuedToEmployeeId.Value;
                    changed = true;
                }

                if (ClearIssuedLocationId)
                {
                    // Clearing happens only when a location is set. For example, LocationId 7 with
                    // ClearIssuedLocationId true becomes null, along with the generic id and work
                    // order, and the tool is marked changed.
                    if (issuedTool.LocationId.HasValue)
                    {
                        issuedTool.LocationId = null;
                        issuedTool.GenericId = null;
                        issuedTool.WorkOrder = null;
                        changed = true;
                    }
                }
                else if (UpdateIssuedLocationId.HasValue && issuedTool.LocationId != UpdateIssuedLocationId)
                {
                    // Moving the tool also drops the generic id and work order. For example,
                    // LocationId 3 with UpdateIssuedLocationId 5 becomes 5, with both of those
                    // fields null.
                    issuedTool.LocationId = UpdateIssuedLocationId;
                    issuedTool.GenericId = null;
                    issuedTool.WorkOrder = null;
                    changed = true;
                }

                if (changed)
                {
                    // The issue time is reset to LogTime only when the employee or location
                    // actually changed.
                    issuedTool.IssuedTime = logInfo.LogTime;
                    issuedToolDb.Update(issuedTool);
                    UpdatedIssuedTools.Add(issuedTool);
                }
            }

            // This runs after the loop, so bags emptied by deletions above are included. Each bag
            // with no tool in process loses its tag and then the bag row itself, but only when
            // TrackingBagsAutoCreate is on.
            if (new ServiceParametersDb(logInfo.DbConnection).GetTrackingBagsAutoCreate())
            {
                new WcfTrackingBagGetter(logInfo.DbConnection).FilterByNoToolInProcess().ForEach(otb =>
                {
                    Log.Write("Deleting orphaned tracking bag: " + otb.LogInfo());
                    tagDb.Delete(otb.Tag);
                    bagDb.Delete(otb.Id);
                });
            }
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            // Per update, exactly one of ToolID and PersonalToolID must be set. Errors carry -1 as
            // the record id when there is no conflicting stored record.
            List<ValidationError> errors = new List<ValidationError>();
            if (mBagTag != null) errors.AddRange(ValidateBagTag(logInfo.DbConnection, mBagTag));

            WcfToolInProcessGetter getter = new WcfToolInProcessGetter(logInfo.DbConnection);
            foreach (WcfToolInProcess update in Updates)
            {
                WcfToolInProcess existing;
                if (update.ToolID.HasValue)
                {
                    if (update.PersonalToolID.HasValue)
                    {
                        // Both identifiers set is reported as Invalid without any lookup.
                        errors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.ToolId, string.Empty,
                            string.Format("One must be blank: {0} / {1}", FieldTypes.ToolId, FieldTypes.PersonalToolId)));
                    }
                    else
                    {
                        existing = getter.GetByToolId(update.ToolID.Value);
                        // When deleting, the tool must already be in process. Otherwise it must
                        // not be in process under another Id; a stored record with the same Id is
                        // the record being updated and is allowed.
                        if (IsDeleting)
                        {
                            if (existing == null) errors.Add(new ValidationError(-1, ValidationErrorTypes.NotFound,
                                FieldTypes.ToolId, update.ToolID.Value.ToString(), null));
                        }
                        else if (existing != null && existing.Id != update.Id)
                        {
                            errors.Add(new ValidationError(existing.Id, ValidationErrorTypes.InUse,
                                FieldTypes.ToolId, update.ToolID.Value.ToString(), null));
                        }
                    }
                }
                else if (update.PersonalToolID.HasValue)
                {
                    existing = getter.GetByPersonalToolId(update.PersonalToolID.Value);
                    if (IsDeleting)
                    {
                        if (existing == null) errors.Add(new ValidationError(-1, ValidationErrorTypes.NotFound,
                            FieldTypes.PersonalToolId, update.PersonalToolID.Value.ToString(), null));
                    }
                    else if (existing != null && existing.Id != update.Id)
                    {
                        errors.Add(new ValidationError(existing.Id, ValidationErrorTypes.InUse,
                            FieldTypes.PersonalToolId, update.PersonalToolID.Value.ToString(), null));
                    }
                }
                else
                {
                    // Neither identifier set is reported against ToolId, and the message names
                    // both fields.
                    errors.Add(new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.ToolId, string.Empty,
                        string.Format("{0}: {1} / {2}", ToolControlSystem.LocalizedText.GUIStrings.CannotBeBlank, FieldTypes.ToolId, FieldTypes.PersonalToolId)));
                }
            }

            // The location consistency check is skipped when deleting.
            if (!IsDeleting)
            {
                // Groups the updates by the TrackingID they carry now; updates without one are not
                // checked.
                foreach (IGrouping<int?, WcfToolInProcess> group in Updates.Where(u => u.TrackingID.HasValue).GroupBy(u => u.TrackingID))
                {
                    WcfToolInProcess first = group.First();
                    // Example: a group with LocationIds 4, 4 and 9 gives the distinct list [4, 9],
                    // so an error is reported with value "9".
                    List<int> locationIds = group.Select(u => u.LocationId).Distinct().ToList();
                    if (locationIds.Count > 1)
                    {
                        errors.Add(new ValidationError(first.Id, ValidationErrorTypes.Invalid, FieldTypes.LocationId, locationIds[1].ToString(),
                            string.Format("Multiple Locations are not allowed for a single tracking ID: TrackingID={0}; Locations={1}",
                                group.Key, string.Join(",", locationIds))));
                    }
                    else
                    {
                        IEnumerable<int> updateIds = group.Select(u => u.Id);
                        // Compares against stored records with the same tracking id that are not
                        // in this batch, because the batch's own new locations were checked above.
                        // The first stored record at another location is reported.
                        WcfToolInProcess conflict = getter.FilterByTrackingId(group.Key.Value)
                            .Where(tip => !updateIds.Contains(tip.Id))
                            .FirstOrDefault(tip => tip.LocationId != first.LocationId);
                        if (conflict != null)
                        {
                            errors.Add(new ValidationError(first.Id, ValidationErrorTypes.Invalid, FieldTypes.LocationId, locationIds[0].ToString(),
                                string.Format("Multiple Locations are not allowed for a single tracking ID: TrackingID={0}; ", group.Key) +
                                string.Format("{0}(ID:{1}) != {2}(ID:{3})", first.LocationId, first.Id, conflict.LocationId, conflict.Id)));
                        }
                    }
                }
            }

            return errors;
        }
        #endregion

        /// <summary>
        /// An existing tag must belong to a tracking bag that has no tools in process. A tag
        /// without a TrackingID is reported as NotUnique, and a bag that is already in use is
        /// reported as InUse.
        /// </summary>
        public static List<ValidationError> ValidateBagTag(DbConnection dbConnection, string bagTag)
        {
            List<ValidationError> errors = new List<ValidationError>();
            WcfTag bagWcfTag = new TagDb(dbConnection).GetByTag(bagTag);

            if (bagWcfTag != null)
            {
                if (!bagWcfTag.TrackingID.HasValue)
                {
                    errors.Add(new ValidationError(-1, ValidationErrorTypes.NotUnique, FieldTypes.Tag, bagTag, null));
                }
                else if (new WcfToolInProcessGetter(dbConnection).FilterByTrackingId(bagWcfTag.TrackingID.Value).Count != 0)
                {
                    errors.Add(new ValidationError(-1, ValidationErrorTypes.InUse, FieldTypes.Tag, bagTag, null));
                }
            }
            else
            {
                WcfParameter autoCreate = new ServiceParametersDb(dbConnection).Get(ParameterNamesService.TrackingBagsAutoCreate);
                // An unknown tag fails only when the parameter exists and is false. A missing
                // parameter makes the comparison null rather than false, so no error is added.
                if (autoCreate?.ValueBoolean == false)
                {
                    errors.Add(new ValidationError(-1, ValidationErrorTypes.NotFound, FieldTypes.Tag, bagTag, null));
                }
            }

            return errors;
        }
    }

    public class TrackingBagUpdater : IDbUpdateManager
    {
        private string mBagTag;
        private bool mIsDeleting;
        
        public TrackingBagUpdater(string bagTag, bool isDeleting)
        {
            mBagTag = bagTag;
            mIsDeleting = isDeleting;
        }

        /// <summary>
        /// Set by ManageUpdate to the new id on add or the removed id on delete. It is 0 before
        /// ManageUpdate runs, and GetPreviousInfo and LogChanges show that value.
        /// </summary>
        public int TrackingBagId { get; private set; }

        #region IDbUpdateManager
        public ConditionLocations ConditionLocation { get { return ConditionLocations.TrackingBag_Panel; } }

        public List<WcfEventLog> RecordedEvents { get { return new List<WcfEventLog>(); } }

        public string GetPreviousInfo()
        {
            return string.Format("{0} = {1}", nameof(TrackingBagId), TrackingBagId);
        }

        public string GetUpdateInfo()
        {
            if (mBagTag == null) return "(Empty)";

            StringBuilder info = new StringBuilder();
            info.Append("mBagTag = " + mBagTag + "; ");
            info.Append(string.Format("{0} = {1}; ", nameof(mIsDeleting), mIsDeleting));

            return info.ToString();
        }

        public string GetUpdateType()
        {
            return "TrackingBagUpdater";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return TrackingBagChangeLogger.LogChanges(new WcfTrackingBag(TrackingBagId) { Tag = mBagTag }, mIsDeleting, logInfo);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            TrackingBagDb trackingBagDb = new TrackingBagDb(logInfo.DbConnection);
            TagDb tagDb = new TagDb(logInfo.DbConnection);

            if (mIsDeleting)
            {
                // The tag is read before it is deleted because its TrackingID is needed
                // afterwards. Validate checks that the tag exists and has a TrackingID.
                WcfTag bagWcfTag = tagDb.GetByTag(mBagTag);
                tagDb.Delete(mBagTag);
                trackingBagDb.Delete(bagWcfTag.TrackingID.Value);
                TrackingBagId = bagWcfTag.TrackingID.Value;
            }
            else
            {
                // Add returns the new bag id, and a tag pointing at that id is created afterwards.
                TrackingBagId = trackingBagDb.Add();
                tagDb.Add(new WcfTag(mBagTag, null, null, null, TrackingBagId));
            }
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            WcfTag bagWcfTag = new TagDb(logInfo.DbConnection).GetByTag(mBagTag);

            if (mIsDeleting)
            {
                if (bagWcfTag == null) return new List<ValidationError> { new ValidationError(-1,
                    ValidationErrorTypes.NotFound, FieldTypes.Tag, mBagTag) };

                if (!bagWcfTag.TrackingID.HasValue) return new List<ValidationError> { new ValidationError(-1,
                        ValidationErrorTypes.Invalid, FieldTypes.Tag, mBagTag, "Tag is not associated with a tracking bag") };
            }
            else
            {
                // Adding fails when the tag already exists, whatever it is attached to, and
                // reports a tag collision error.
                if (bagWcfTag != null) return new List<ValidationError> { TagValidator.BuildTagCollisionError(bagWcfTag, -1) };
            }

            return new List<ValidationError>();
        }
        #endregion
    }
}
