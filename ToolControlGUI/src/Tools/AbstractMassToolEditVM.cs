/*
 * Runs a bulk edit of many tools, with derived classes supplying how each item is built and sent.
 * The constructor loads the location tree and the location list once. Execute resolves a device
 * location for each edit target, lets the subclass build one IMassEditItem per target, counts
 * supported and unsupported items, and asks the user to confirm once or twice. After confirmation,
 * a background task sends the supported items to SendUpdate, grouped by device location and split
 * into batches of 250, then reports success or the failures for each device. The counters set by
 * SaveStatsForPrompt feed every prompt string, so they must be filled before any prompt is built.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using Common;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    public abstract class AbstractMassToolEditVM : AbstractProgressLogVM
    {
        /// <summary>
        /// Holds the targets to edit; the total count of its EditTargets is also what
        /// ProcessUpdates compares against MaxMassItems.
        /// </summary>
        protected HotLinkEditInfo mEditRequest;
        protected readonly IDisplayManagerInfo mInfo;

        /// <summary>
        /// Set to the number of unique device locations and used as the denominator of the progress
        /// bar, while mCurrentDevice counts finished device groups and is reset to 0 after each
        /// send.
        /// </summary>
        protected int mTotalDeviceCount;
        protected int mCurrentDevice;
        protected readonly int mLocalDeviceId;

        /// <summary>
        /// Loaded once in the constructor and used by Execute to find the nearest ancestor of
        /// device type for each home location.
        /// </summary>
        protected List<WcfLocationClosure> mLocationTree;
        protected List<WcfLocation> mLocations;

        /// <summary>
        /// True when at least one built item is unsupported; it decides whether prompts include the
        /// change-prohibited section.
        /// </summary>
        protected bool mHasUnsupportedUpdate;

        /// <summary>
        /// A location id of -1 means no location is known; unsupported items are counted and
        /// reported but never sent.
        /// </summary>
        public interface IMassEditItem
        {
            int HomeLocationId { get; }
            int DeviceLocationId { get; }
            bool IsUnsupportedRequest { get; }
            ChangeProhibitedReasons ErrorType { get; }
        }

        public enum ChangeProhibitedReasons
        {
            ToolMustBelongToDevice,
            CantDeactivateToolInPocket,
            CantDeactivateDevice,
            AlreadyDeactivated,
            ItemNotFound,
            CantDeliverNonIssuedTool,
            CantMoveHomeLocationForKitTool,
            ToolMustBeIssuedBeforeMovingToAnotherDevice,
            CantMoveHomeLocationForDevice,
            CantMoveHomeLocationToolInPocket,
            CantCompleteToolNotInProcess,
            NoTagFound,
            TagTooLong
        }
        /// <summary>
        /// Each of the four constructors sets HomeLocationId, DeviceLocationId and
        /// IsUnsupportedRequest; ErrorType is set only by the error constructors and otherwise
        /// keeps the enum default, ToolMustBelongToDevice.
        /// </summary>
        public class MassEditItem<T> : IMassEditItem
        {
            public int HomeLocationId { get; }
            public int DeviceLocationId { get; }
            public bool IsUnsupportedRequest { get; }
            public ChangeProhibitedReasons ErrorType { get; }
            public T Update;

            //deviceLocationRequired - forces this IMassEditItem to be unsupported when no device location is given
            public MassEditItem(int homeLocationId, int deviceLocationId, T update, bool deviceLocationRequired = true) 
            {
                HomeLocationId = homeLocationId;
                DeviceLocationId = deviceLocationId;
                // An item is unsupported when a device location is required but is -1, or when
                // update is null; such items get no explicit ErrorType, so the prompt lists them
                // under the default ToolMustBelongToDevice reason.
                IsUnsupportedRequest = (deviceLocationRequired && DeviceLocationId == -1) || update == null;
                Update = update;
            }

            /// <summary>
            /// Always supported and carries no device location, so all such items fall into one
            /// device group keyed -1 when sent.
            /// </summary>
            public MassEditItem(int homeLocationId, T update)
            {//This constructor should be used when update requires domain location id
                HomeLocationId = homeLocationId;
                DeviceLocationId = -1;
                IsUnsupportedRequest = false;
                Update = update;
            }
            /// <summary>
            /// A non-null errorType makes the item unsupported and leaves Update unset; a null
            /// errorType gives a supported item with no locations.
            /// </summary>
            public MassEditItem(T update, ChangeProhibitedReasons? errorType)
            {
                HomeLocationId = -1;
                DeviceLocationId = -1;
                if (errorType.HasValue)
                {
                    IsUnsupportedRequest = true;
                    ErrorType = errorType.Value;
                }
                else
                {
                    IsUnsupportedRequest = false;
                    Update = update;
                }
            }
            public MassEditItem(ChangeProhibitedReasons errorType)
            {
                HomeLocationId = -1;
                DeviceLocationId = -1;
                IsUnsupportedRequest = true;
                ErrorType = errorType;
            }
        }

        /// <summary>
        /// Null means no limit; a derived value is compared with the whole request's target count,
        /// not with a batch.
        /// </summary>
        protected virtual int? MaxMassItems { get => null; }

        /// <summary>
        /// These stay -1 until SaveStatsForPrompt runs inside Execute.
        /// </summary>
        protected int mUniqueDeviceCount = -1;
        protected int mToolCount = -1;
        protected int mUnsupportedToolCount = -1;
        /// <summary>
        /// The connection is opened only to read the complete location link list and all locations,
        /// and is disposed before the constructor returns.
        /// </summary>
        public AbstractMassToolEditVM(HotLinkEditInfo editRequest, IDisplayManagerInfo info, int localDeviceId = -1) : base(string.Concat(GUIStrings.Editing, ": ", GUIStrings.Tools), info)
        {
            mEditRequest = editRequest;
            mInfo = info;
            mLocalDeviceId = localDeviceId;

            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();

                var locationTree = new LocationTreeDb(dbConnection);
                mLocationTree = locationTree.GetCompleteLinkList();
                mLocations = new WcfLocationGetter(dbConnection).GetAll();
            }
        }

        public virtual void Execute() 
        {
            var updates = new List<IMassEditItem>();
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();

                List<WcfDevice> inventoryDevices = null;
                // Collects every LocationTypes value whose IsDevice is true, so any device kind
                // counts as an ancestor.
                var deviceLocTypes = EnumHelpers.ValuesWhereTrue((LocationTypes x) => { return x.IsDevice(); });
                // Grouping by home location means the ancestor lookup runs once per distinct home
                // location instead of once per target.
                foreach (var homeLocGroup in mEditRequest.EditTargets.GroupBy(et => et.HomeLocationId))
                {
                    // Null when no ancestor of a device type exists; those targets are then
                    // treated as belonging to inventory devices.
                    var deviceLocationId = mLocationTree.GetAncestorForType(homeLocGroup.Key, deviceLocTypes, mLocations);
                    if (deviceLocationId != null)
                    {
                        updates.AddRange(homeLocGroup.Select(hlg => ConstructMassEditItem(hlg, homeLocGroup.Key, deviceLocationId.Value, dbConnection)));
                    }
                    else
                    {
                        //It's an inventory device
                        if (inventoryDevices == null) inventoryDevices = new WcfDeviceGetter(dbConnection).GetAll();
                        // The device list is fetched at most once per Execute; each target is
                        // matched by the tool id equal to its SubId, and with no match the device
                        // location passed on is -1.
                        foreach (var editTarget in homeLocGroup)
                        {
                            var inventoryLocation = inventoryDevices.FirstOrDefault(d => d.ToolId == editTarget.SubId);
                            updates.Add(ConstructMassEditItem(editTarget, homeLocGroup.Key, inventoryLocation?.InventoryLocationId ?? -1, dbConnection));
                        }
                    }
                }
            }

            // A false result from the hook cancels the command without showing any prompt.
            if (PerformAdditionalProcessingToListOfUpdates(updates))
            {
                SaveStatsForPrompt(updates);
                PromptUserToConfirmOperation(updates);
            }
            else
            {
                CancelCommandExecute();
            }
        }

        /// <summary>
        /// Hook that may inspect or change the built list before it is counted; it returns false to
        /// stop the operation.
        /// </summary>
        virtual protected bool PerformAdditionalProcessingToListOfUpdates(List<IMassEditItem> massEditItems) { return true; }

        /// <summary>
        /// Example: 5 updates, 2 unsupported, and the supported ones at device locations 10, 10 and
        /// 12 give a unique device count of 2, a tool count of 3 and an unsupported count of 2.
        /// </summary>
        private void SaveStatsForPrompt(List<IMassEditItem> updates)
        {
            var supportedTargets = updates.Where(u => !u.IsUnsupportedRequest);
            var uniqueDeviceLocationIds = supportedTargets.Select(dt => dt.DeviceLocationId).Distinct().ToList();

            mUniqueDeviceCount = uniqueDeviceLocationIds.Count;
            mHasUnsupportedUpdate = updates.Any(u => u.IsUnsupportedRequest);
            mTotalDeviceCount = mUniqueDeviceCount;
            mToolCount = updates.Count;

            mUnsupportedToolCount = 0;
            if (mHasUnsupportedUpdate)
            {
                mUnsupportedToolCount = updates.Count(dt => dt.IsUnsupportedRequest);
                mToolCount -= mUnsupportedToolCount;
            }
        }

        virtual protected string GetBaseUnsupporedErrorpromptString()
        {
            // With the example counts this reads "(2/5)": unsupported items over all items.
            return $"{GUIStrings.ChangeProhibited} ({mUnsupportedToolCount}/{mToolCount + mUnsupportedToolCount})";
        }

        /// <summary>
        /// After the base line, adds one line per error type with its item count, such as a count
        /// of 2 followed by the reason text.
        /// </summary>
        private string BuildUnsupportedErrorPromptString(List<IMassEditItem> updates)
        {
            if (mHasUnsupportedUpdate)
            { 
                string toReturn = GetBaseUnsupporedErrorpromptString();

                var errorGroups = updates.Where(u => (u).IsUnsupportedRequest).GroupBy(u => (u).ErrorType);

                foreach (var errorGroup in errorGroups)
                    toReturn += $"\n{errorGroup.Count()}: {errorGroup.Key.ToReasonString()}";

                return toReturn;
            }

            return string.Empty;
        }

        virtual protected string GetUserPromptToConfirm()
        {
            return $": {mToolCount} {GUIStrings.Tools} {GUIStrings.ContainedIn} {mUniqueDeviceCount} {GUIStrings.Devices}?";
        }

        /// <summary>
        /// When nothing supported remains, only a message overlay is shown and closing it finishes
        /// the command; otherwise a confirm or cancel dialog is shown whose answer goes to
        /// OnUserConfirmResponse.
        /// </summary>
        protected virtual void PromptUserToConfirmOperation(List<IMassEditItem> updates)
        {
            var prompt = string.Empty;

            if (mHasUnsupportedUpdate)
            {
                prompt += BuildUnsupportedErrorPromptString(updates);
            }

            if (mUniqueDeviceCount == 0)
            {
                BuildUnsupportedErrorPromptString(updates);
                UpdateProgress(prompt);
                new MessageOverlayVM(prompt, mInfo, OnFinished).Launch();
                return;
            }

            var basePrompt = GetUserPromptToConfirm();
            if (mHasUnsupportedUpdate)
            {
                prompt += "\n\n";
                // With the example counts this shows "(3/5)", the items that will be sent.
                prompt += $"{GUIStrings.Allowed}: ({mToolCount}/{mToolCount + mUnsupportedToolCount})\n\n";
            }
            prompt += basePrompt;

            UpdateProgress(prompt);
            new DialogOverlayVM(prompt, mInfo, (x) => OnUserConfirmResponse(x, updates), GUIStrings.Confirm, GUIStrings.Cancel).Launch();
        }

        /// <summary>
        /// A non-null additional prompt adds a second confirmation before sending, and cancelling
        /// at either step finishes without sending.
        /// </summary>
        private void OnUserConfirmResponse(bool accepted, List<IMassEditItem> updates)
        {
            Log.Write($"User response: {accepted}");
            if (accepted)
            {
                var additionalPromptStrings = GetAdditionalPromptString();
                if (additionalPromptStrings == null)
                    SendUpdateToService(updates);
                else 
                    new DialogOverlayVM(additionalPromptStrings, mInfo, (x) => OnUserSecondConfirmResponse(x, updates), GUIStrings.Confirm, GUIStrings.Cancel).Launch();
            }
            else
                OnFinished();
        }
        private void OnUserSecondConfirmResponse(bool accepted, List<IMassEditItem> updates)
        {
            Log.Write($"User response: {accepted}");
            if (accepted)
                SendUpdateToService(updates);
            else
                OnFinished();
        }

        protected virtual string GetAdditionalPromptString() { return null; }

        /// <summary>
        /// Called once per device group just before sending, so a subclass can reshape or replace
        /// that group's list.
        /// </summary>
        protected virtual List<IMassEditItem> PreprocessUpdatesToService(int deviceLocationId, List<IMassEditItem> updates) { return updates; }

        /// <summary>
        /// Returning false sends a whole device group in one call, whatever its size.
        /// </summary>
        protected virtual bool SupportBatching(List<IMassEditItem> updates) { return true; }

        //Mass updates are sent to the service in batches
        private void SendUpdateToService(List<IMassEditItem> massUpdates)
        {
            // Sending and result reporting run on a background task, so the confirm dialog
            // callback returns right away.
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.MassToolEdit, mInfo, () =>
            {
                UpdateProgress($"{GUIStrings.Update} {GUIStrings.Devices}");
                var failedDeviceIdList = new List<(int deviceLocationId, int numFailed, int numTotal, ConditionInfo ci)>();
                // Unsupported items are dropped here, and each device group is sent and counted
                // separately.
                foreach (var deviceIdGroup in massUpdates.Where(m => !m.IsUnsupportedRequest).GroupBy(datu => datu.DeviceLocationId))
                {
                    var updates = this.PreprocessUpdatesToService(deviceIdGroup.Key, deviceIdGroup.ToList());
                    // Example: 600 updates give batches at i = 0, 1 and 2 of 250, 250 and 100
                    // items. A failure in batch 1 records 600 - 250 = 350 failed, and the loop
                    // still goes on to batch 2.
                    if (SupportBatching(updates) && updates.Count > 250)
                    {
                        for (int i = 0; i * 250 < updates.Count; i++)
                        {
                            var breatchedUpdates = updates.Skip(i * 250).Take(250).ToList();
                            try
                            {
                                ProcessUpdates(breatchedUpdates);

                                var toolCntStr = $" : {GUIStrings.Tools} -({(i + 1) * 250})/({updates.Count})";
                                RefreshProgressBar($" ({mCurrentDevice})/({mTotalDeviceCount}){toolCntStr}", false);
                            }
                            catch (ToolControlException ce)
                            {
                                var failed = updates.Count - (i * 250);
                                ce.Condition.Details += $" : {GUIStrings.Tools} {GUIStrings.Failed} ({failed})/({updates.Count})";
                                failedDeviceIdList.Add((deviceIdGroup.Key, failed, updates.Count, ce.Condition));
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            ProcessUpdates(updates);
                        }
                        catch (ToolControlException te)
                        {
                            failedDeviceIdList.Add((deviceIdGroup.Key, updates.Count, updates.Count, te.Condition));
                        }
                    }

                    // The counter advances per device group whether or not its sends failed.
                    mCurrentDevice++;
                    RefreshProgressBar(mCurrentDevice, mTotalDeviceCount, true);

                    // Local function that captures the current device group's key and turns every
                    // failure into a ToolControlException for the callers above.
                    void ProcessUpdates(List<IMassEditItem> batch)
                    {
                        try
                        {
                            // The limit is checked against the whole request, so once exceeded
                            // every batch of every device fails with the same condition.
                            if (MaxMassItems != null && mEditRequest.EditTargets.Count > MaxMassItems)
                                throw new ToolControlException(new ConditionInfo(ConditionCodes.ValidationFailure, ConditionLocations.MassToolEditMaxItems) { Details = $"{GUIStrings.ExceededMassToolEditItems} {MaxMassItems}" });
                            SendUpdate(deviceIdGroup.Key, batch);
                        }
                        catch (ToolControlValidationException vale)
                        {
                            // Appends each validation error to the condition details before
                            // rethrowing, so the failure report shows them.
                            vale.Condition.Details += string.Join(Environment.NewLine, vale.ValidationErrors.Select(e => e.ToDisplayString()));
                            throw;
                        }
                        catch (ToolControlException) { throw; }
                        catch (Exception e)
                        {
                            // Any other exception is wrapped with the UnhandledException code so
                            // the catch blocks above still record it.
                            throw new ToolControlException(new ConditionInfo(ConditionCodes.UnhandledException, ConditionLocations.MassToolEdit, e.Message), e);
                        }
                    }
                }

                //User feedback needed (for success or failure) after a mass edit is complete.
                if (failedDeviceIdList.Count == 0)
                {
                    // On full success, the closing message also shows the subclass warning when
                    // one is given.
                    var completeStr = $"{GUIStrings.Complete}: {GUIStrings.Success}";
                    UpdateProgress(completeStr);
                    new MessageOverlayVM(
                                        string.IsNullOrEmpty(WarningStringAddendum) ? completeStr : $"{completeStr}\n\n{WarningStringAddendum}", 
                                        mInfo,
                                        CancelCommandExecute).Launch();
                }
                else
                {
                    ReportFailureExplanation(failedDeviceIdList);
                    if (!string.IsNullOrEmpty(WarningStringAddendum))
                        UpdateProgress(WarningStringAddendum);
                }
                // Reset so that a later send starts its progress count from zero.
                mCurrentDevice = 0;
            });
        }

        /// <summary>
        /// Sends one batch for one device location and must throw to have that batch counted as
        /// failed.
        /// </summary>
        abstract protected void SendUpdate(int deviceLocationId, List<IMassEditItem> updates);
        /// <summary>
        /// Called once per edit target with the connection Execute holds open.
        /// </summary>
        abstract protected IMassEditItem ConstructMassEditItem(MassEditTarget target, int homeLocationId, int deviceLocationId, DbConnection dbConnection);
        /// <summary>
        /// Null or empty adds no warning text to the final result.
        /// </summary>
        virtual protected string WarningStringAddendum { get => null; }

        /// <summary>
        /// Builds one line per failure entry, naming the device location or falling back to the
        /// Service label when no location is found for the id. Tabs and line breaks are removed so
        /// each entry stays on one line, and all lines are written to the progress log.
        /// </summary>
        protected void ReportFailureExplanation(List<(int deviceLocationId, int numFailed, int numTotal, ConditionInfo ci)> failedDeviceIdList)
        {
            List<string> displayStrings;
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                var locationGetter = new WcfLocationGetter(dbConnection);
                displayStrings = failedDeviceIdList.Select(d => $"   {GUIStrings.Failed} - {locationGetter.GetByPrimaryKey(d.deviceLocationId)?.DisplayName ?? GUIStrings.Service}: {d.numFailed} of {d.numTotal} {GUIStrings.Tools}:" + $" {d.ci.ShortDisplay} ({d.ci.Details})").Select(d => Regex.Replace(d, @"\t|\n|\r", "")).ToList();
            }

            UpdateProgress($"{GUIStrings.FinishedWithErrors} : " + Environment.NewLine + string.Join(Environment.NewLine, displayStrings));
        }
    }
}
