/*
 * Runs a tool custody transfer as a progress-logged dialog, gathering its inputs step by step.
 * Each public TransferCustody overload funnels into TransferCustody_Internal, which resolves the
 * location and launches a picker for whatever is still missing: source employee, tool list or
 * recipient. After each pick it re-enters itself on a new task with the picked value, until tools
 * and recipient are both known. The candidate tool list survives between passes in a field, while
 * the other choices travel as arguments. The final pass sends the updates one device-location
 * group at a time and sorts the tools into ToolsTransferred or ToolsNotTransferred.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlGUI.Tools.Selectors;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.IssuedTools
{
    public class CustodyBulkTransferVM : AbstractProgressLogVM
    {
        /// <summary>
        /// Filled one device-location group at a time during the final pass. Nothing here clears
        /// it, so a reused instance keeps results from earlier runs.
        /// </summary>
        public List<ToolDisplay> ToolsTransferred { get; } = new List<ToolDisplay>();
        /// <summary>
        /// Holds whole groups whose updater call threw. A partly applied group is never split
        /// between this list and ToolsTransferred.
        /// </summary>
        public List<ToolDisplay> ToolsNotTransferred { get; } = new List<ToolDisplay>();
        private readonly IDisplayManagerInfo mInfo;
        /// <summary>
        /// Stays null until the caller supplies it or it is loaded for a chosen source employee.
        /// Once it is non-null, later passes skip the source-employee step and go straight to the
        /// tool picker.
        /// </summary>
        private List<ToolDisplay> mToolTransferCandidates;
        /// <summary>
        /// The default of -1 means the current location is used as the transfer location without
        /// any lookup.
        /// </summary>
        private readonly int mLocalDeviceId;
        /// <summary>
        /// Set to null after its first call in OnFinished, so the caller is notified at most once.
        /// </summary>
        private Action mFinishedCallback;

        public CustodyBulkTransferVM(IDisplayManagerInfo info, Action finishedCallback, List<ToolDisplay>
            toolTransferCandidates = null, int localDeviceId = -1)
            : base(GUIStrings.CustodyTransfer, info)
        {
            mInfo = info;
            mToolTransferCandidates = toolTransferCandidates;
            mLocalDeviceId = localDeviceId;
            mFinishedCallback = finishedCallback;
        }

        /// <summary>Launch picker for employee - This should return only employees who are
        ///     responsible for an issued tool whose home is the given location.</summary>
        /// <param name="xfrLocation">Provides the location, for which only those employees are allowed
        ///     to be selected, who are currently responsible for a tool at this location' id.</param>
        /// <param name="callback">Custom triggered action once a valid employee has been selected.</param>
        private void LaunchXfrFromEmployeePicker(WcfLocation xfrLocation, Action<WcfEmployee> callback)
        {
            // The picker only offers employees that the getter returns for this location id. An
            // empty result shows the not-found message with the location's name.
            LaunchEmployeePicker(
                ConditionLocations.LaunchXfrFromEmployeePicker_649,
                GUIStrings.SelectTransferCustodyFromEmployee,
                (dbConnection) =>
                    new WcfEmployeeGetter(dbConnection).FilterByIssuedToolAndToolHomeLocationId(xfrLocation.Id),
                GUIStrings.IssuedTools + ": " + GUIStrings.NotFound + " (" + xfrLocation.DisplayName + ")",
                callback);
        }

        /// <summary>Launch picker for employee - To select employees who have the transfer
        ///     permission at all of the given locations, except the transfer from employee.</summary>
        /// <param name="locationIds">Location id's that must have all permission types.</param>
        /// <param name="xfrFromEmployee">Screen object for the selected employee that is being transferred from.</param>
        /// <param name="callback">Custom triggered action once a valid employee has been selected.</param>
        private void LaunchXfrToEmployeePicker(List<int> locationIds, IScreenObject xfrFromEmployee, Action<WcfEmployee> callback)
        {
            // xfrFromEmployee may be null. In that case the filter compares ids against null,
            // which is never equal, so nobody is excluded.
            LaunchEmployeePicker(
                ConditionLocations.LaunchXfrToEmployeePicker_650,
                GUIStrings.Select + ": " + GUIStrings.Recipient,
                (dbConnection) => new WcfEmployeeGetter(dbConnection)
                    .FilterByPermissionAtAllLocations(Permissions.ToolTransferToEmployee, locationIds)
                    .Where(e => e.Id != xfrFromEmployee?.Id),
                GUIStrings.Employees + ": " + GUIStrings.NotFound + " (" + GUIStrings.InsufficientPermissions + ")" +
                    Environment.NewLine + GUIStrings.ToolCustodyTransferToEmployeeMustHaveDeviceAccessForAll,
                callback);
        }

        /// <summary>
        /// Shared by both employee pickers. It logs the prompt, runs the getter on an open
        /// connection and shows a single-choice list. On a valid pick it hands the employee to
        /// callback. On an empty list or a cancel it ends through CancelCommandExecute.
        /// </summary>
        private void LaunchEmployeePicker(ConditionLocations conditionLocation, string userPrompt,
            Func<DbConnection, IEnumerable<WcfEmployee>> employeeGetter, string zeroItemsErrorMessage, Action<WcfEmployee> callback)
        {
            UpdateProgress(userPrompt);
            mInfo.ErrorHandlerFactory.Invoke(() =>
            {
                using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    dbConnection.Open();
                    var origEmps = employeeGetter.Invoke(dbConnection);

                    // The getter's query runs here and again when the list items are built, both
                    // while the connection is still open.
                    if (origEmps.Count() == 0)
                    {
                        // With no employees to pick from, the flow stops. The overlay's dismissal
                        // calls CancelCommandExecute, and the return skips the picker.
                        RefreshProgressBar(zeroItemsErrorMessage, true);
                        new MessageOverlayVM(zeroItemsErrorMessage, mInfo, CancelCommandExecute).Launch();
                        return;
                    }

                    new MultiItemSelectVM(
                        mInfo,
                        userPrompt,
                        origEmps.Select(e => new SelectableScreenObject(e)).OrderBy(e => e.DisplayName),
                        items =>
                        {
                            ExceptionHelper.ExceptionDisplayHandler(conditionLocation,
                                mInfo,
                                () =>
                                {
                                    // The callback only proceeds when the first returned item is a
                                    // WcfEmployee. A null list, an empty list or any other item
                                    // type is treated as a cancel.
                                    if ((items?.FirstOrDefault()) is WcfEmployee selectedEmp)
                                    {
                                        RefreshProgressBar(": " + selectedEmp.DisplayName, true);
                                        callback.Invoke(selectedEmp);
                                    }
                                    else
                                    {
                                        RefreshProgressBar(": " + GUIStrings.Cancelled, true);
                                        CancelCommandExecute();
                                    }
                                });
                        }).Launch();
                }
            },
            conditionLocation,
            handlerTypeOverride: HandlerType.DisplayOverlay_Background);
        }

        /// <summary>
        /// Only reached when mToolTransferCandidates is non-null, because the branch that loads or
        /// requires candidates comes first in TransferCustody_Internal.
        /// </summary>
        private void LaunchToolPicker(string xfrSummary, IScreenObject xfrFromEmployee,
            WcfEmployee xfrToEmployee, Action<List<ToolDisplay>> callback)
        {
            mInfo.ErrorHandlerFactory.Invoke(() =>
            {
                string userPrompt = GUIStrings.Confirm + ": " + GUIStrings.CustodyTransfer + 
                    " (" + xfrSummary + ")";
                UpdateProgress(userPrompt);
                // Collects the distinct home location ids of the candidates at which the current
                // employee holds ToolCustodyTransfer permission. For example, candidates homed at
                // locations 4, 4 and 7, with permission only at 7, give [7].
                var canAdvanceHomeLocationIds = new List<int>();
                // Without a connection string the list stays empty. Every candidate then falls
                // into the first set, and the selection predicate accepts none.
                if (mInfo.DbConnectionString != null)
                {
                    using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        dbConnection.Open();
                        var ltdb = new LocationTreeDb(dbConnection);
                        canAdvanceHomeLocationIds.AddRange(mToolTransferCandidates
                            .Select(t => t.HomeLocation.Id)
                            .Distinct()
                            .Where(locId => ltdb.PermissionCheck(mInfo.CurrentEmployee.Id, locId, Permissions.ToolCustodyTransfer)));
                    }
                }
                new ToolSelectVM<ToolDisplay>(mInfo,
                        userPrompt,
                        GUIStrings.From + ": " + (xfrFromEmployee?.DisplayName ?? GUIStrings.MultipleEmployees) + " 🡆",
                        "🡆 " + GUIStrings.To + ": " + (xfrToEmployee?.DisplayName ?? GUIStrings.Recipient),
                        mToolTransferCandidates.Where(tc => !canAdvanceHomeLocationIds.Contains(tc.HomeLocation.Id)),
                        mToolTransferCandidates.Where(tc => canAdvanceHomeLocationIds.Contains(tc.HomeLocation.Id)),
                        null,
                        selectedItems =>
                        {
                            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.TransferCustody_BulkTool_651,
                                mInfo,
                                () =>
                                {
                                    // A null selection means the picker was cancelled. A non-null
                                    // list is logged with its count and passed on, even when it is
                                    // empty.
                                    if (selectedItems != null)
                                    {
                                        RefreshProgressBar(String.Format(": {0} = {1}",
                                            GUIStrings.Tools, selectedItems.Count), true);
                                        callback.Invoke(selectedItems.Cast<ToolDisplay>().ToList());
                                    }
                                    else
                                    {
                                        RefreshProgressBar(": " + GUIStrings.Cancelled, true);
                                        CancelCommandExecute();
                                    }
                                });
                        },
                        tool => tool != null && canAdvanceHomeLocationIds.Contains(tool.HomeLocation.Id))
                    .Launch();
            },
            ConditionLocations.TransferCustody_BulkTool_651,
            handlerTypeOverride: HandlerType.DisplayOverlay_Background);
        }

        /// <summary>
        ///     Transfer tool custody without any pre-selected entity.
        /// </summary>
        public void TransferCustody()
        {
            // A database connection is needed here because later passes query employees and tools.
            // The overload taking a tool list and a recipient does no such check.
            if (mInfo.DbConnectionString == null) throw new NotSupportedException("A database connection is required!");
            TransferCustody_Internal();
        }

        /// <summary>
        ///     Transfer tool custody with a specified source employee. The
        ///     user will select the possible tools to transfer as well as the
        ///     transfer to employee.
        /// </summary>
        public void TransferCustody(IScreenObject xfrFromEmployee)
        {
            if (mInfo.DbConnectionString == null) throw new NotSupportedException("A database connection is required!");
            TransferCustody_Internal(xfrFromEmployee: xfrFromEmployee);
        }

        /// <summary>
        /// With both tools and recipient given, the first pass goes straight to the update step
        /// without any picker.
        /// </summary>
        public void TransferCustody(List<ToolDisplay> toolsToTransfer, WcfEmployee xfrToEmployee)
        {
            TransferCustody_Internal(toolsToTransfer: toolsToTransfer, xfrToEmployee: xfrToEmployee);
        }

        /// <summary>
        /// Every re-entry omits xfrLocation, so the location is resolved again on each pass from
        /// the current location and mLocalDeviceId.
        /// </summary>
        private void TransferCustody_Internal(WcfLocation xfrLocation = null, 
            IScreenObject xfrFromEmployee = null, List<ToolDisplay> toolsToTransfer =
            null, WcfEmployee xfrToEmployee = null)
        {
            if (xfrLocation == null)
            {
                // The current location is used when it equals the local device or no device was
                // given.
                if(mInfo.CurrentLocation.Id == mLocalDeviceId || mLocalDeviceId == -1)
                {
                    xfrLocation = mInfo.CurrentLocation;
                }
                else
                {
                    using(var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        dbConnection.Open();
                        // Otherwise the current location is kept when the tree reports a
                        // descendant relation for the pair (current location, local device). If
                        // not, the transfer location becomes the device's own location record.
                        if(new LocationTreeDb(dbConnection).IsDescendant(
                            new WcfIdRelation() { Id1 = mInfo.CurrentLocation.Id, Id2 = mLocalDeviceId }))
                        {
                            xfrLocation = mInfo.CurrentLocation;
                        }
                        else
                        {
                            xfrLocation = new WcfLocationGetter(dbConnection)
                                .GetByPrimaryKey(mLocalDeviceId);
                        }
                    }
                }
            }

            var builder = new StringBuilder();
            if (xfrFromEmployee != null)
            {
                builder.Append(xfrFromEmployee.DisplayName + " ");
            }
            else if(toolsToTransfer?.GroupBy(t => t.IssuedTool.Employee.Id).Count() > 1)
            {
                builder.Append(GUIStrings.MultipleEmployees + " ");
            }
            else
            {
                builder.Append(GUIStrings.ResponsibleEmployee + " (" + GUIStrings.Current + ") ");
            }
            if (xfrToEmployee != null)
            {
                builder.Append("🡆 " + xfrToEmployee.DisplayName);
            }
            else
            {
                builder.Append("🡆 " + GUIStrings.Recipient);
            }
            builder.Append(" @ " + xfrLocation.DisplayName);
            string xfrSummary = builder.ToString();

            mInfo.ErrorHandlerFactory.Invoke(() =>
            {
                try
                {
                    // Branch order sets the flow. Tools and recipient known means transfer. No
                    // tools and no candidates means choose the source employee or load their
                    // tools. No tools but candidates means pick tools. Tools but no recipient
                    // means pick the recipient.
                    if (toolsToTransfer != null && xfrToEmployee != null)
                    {
                        UpdateProgress(GUIStrings.Start + ": " + xfrSummary);
                        UpdateProgress(GUIStrings.CustodyTransfer);
                        RefreshProgressBar(0, toolsToTransfer.Count, true);

                        // Tools are grouped by device location so that each updater call covers
                        // exactly one device.
                        var groupsByDevice = toolsToTransfer.GroupBy(t => t.ToolInfo.DeviceLocationID);
                        // Pass each device location group to the updater separately as it maintains device database atomicity
                        DateTime logTime = DateTime.UtcNow;
                        foreach (var itemGroup in groupsByDevice)
                        {
                            try
                            {
                                var wcfToolChangeUpdates = itemGroup.Select(t =>
                                {
                                    // The issued-tool record is copied before the recipient and
                                    // time are set, rather than being changed in place.
                                    var withEmployeeUpdated = t.IssuedTool.IssuedTool.Copy();
                                    withEmployeeUpdated.EmployeeId = xfrToEmployee.Id;
                                    withEmployeeUpdated.IssuedTime = logTime;
                                    return new WcfToolChangeUpdate(t.Id, null,
                                        new WcfIssuedToolUpdate(withEmployeeUpdated,
                                            // action employee id is current employee not the one
                                            // to be updated or the one responsible previously.
                                            mInfo.CurrentEmployee.Id,
                                            0.0M, 0.0M));
                                }).ToList();
                                ToolChangeUpdaterFactory.ExecuteUpdater(mInfo,
                                    wcfToolChangeUpdates,
                                    itemGroup.Key, mLocalDeviceId);
                                ToolsTransferred.AddRange(itemGroup.Select(t => t));
                                RefreshProgressBar(ToolsTransferred.Count, toolsToTransfer.Count, true);
                            }
                            catch (Exception ex)
                            {
                                ToolsNotTransferred.AddRange(itemGroup.Select(t => t));
                            }
                        }

                        if (ToolsNotTransferred.Count == 0)
                        {
                            UpdateProgress(GUIStrings.Complete + ": " + GUIStrings.Success + " (" + xfrSummary + ")");
                            new MessageOverlayVM(GUIStrings.Complete + ": " + GUIStrings.Success, mInfo, CancelCommandExecute).Launch();
                        }
                        else
                        {
                            // Each failing device is named by the home location path root of the
                            // first tool in its group.
                            var failedLocations = ToolsNotTransferred
                                .GroupBy(t => t.ToolInfo.DeviceLocationID)
                                .Select(d => d.First().HomeLocationPathRoot);
                            UpdateProgress(GUIStrings.Finished + " (" + GUIStrings.CommunicationFailure + "): " +
                                GUIStrings.OperationMustBeCompletedLocally + Environment.NewLine +
                                String.Join(Environment.NewLine,
                                failedLocations.Select(d => "   " + GUIStrings.Failed + " - " + d)));

                            new MessageOverlayVM(GUIStrings.CustodyTransfer + ": (" + xfrSummary + ")" +
                                (ToolsTransferred.Count == 0 ? String.Empty :
                                    String.Format("{0} - {1} = {2}/{3}", Environment.NewLine, GUIStrings.Success, ToolsTransferred.Count, toolsToTransfer.Count)) +
                                String.Format("{0} - {1} = {2}/{3} ({4})", Environment.NewLine, GUIStrings.Failed, ToolsNotTransferred.Count, toolsToTransfer.Count, GUIStrings.OperationMustBeCompletedLocally) +
                                Environment.NewLine + "      " + String.Join(", ", failedLocations)
                                , mInfo).Launch();
                        }
                    }
                    else if (toolsToTransfer == null && mToolTransferCandidates == null)
                    {
                        if (xfrFromEmployee == null)
                        {
                            LaunchXfrFromEmployeePicker(xfrLocation, selectedEmp =>
                            {
                                xfrFromEmployee = selectedEmp;
                                // The next pass runs on a thread-pool task instead of inside the
                                // picker callback, carrying the chosen employee forward.
                                Task.Run(() => TransferCustody_Internal(
                                    xfrFromEmployee: xfrFromEmployee,
                                    toolsToTransfer: toolsToTransfer,
                                    xfrToEmployee: xfrToEmployee));
                            });
                        }
                        else
                        {
                            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                            {
                                dbConnection.Open();
                                mToolTransferCandidates = new ToolDisplayGetter(dbConnection, mInfo.UserDefinedFieldCache)
                                    .FilterByIssuedToEmployeeAndLocationId(
                                        xfrFromEmployee.Id,
                                        xfrLocation.Id);
                            }
                            // A non-empty candidate list sends the next pass to the tool picker
                            // branch, since mToolTransferCandidates is now non-null.
                            if (mToolTransferCandidates.Count() > 0)
                            {
                                Task.Run(() => TransferCustody_Internal(
                                    xfrFromEmployee: xfrFromEmployee,
                                    toolsToTransfer: toolsToTransfer,
                                    xfrToEmployee: xfrToEmployee));
                            }
                            else
                            {
                                // No issued tools were found for this employee at the location.
                                // Dismissing the message cancels the dialog.
                                new MessageOverlayVM(GUIStrings.IssuedTools + ": " + GUIStrings.NotFound + " (" +
                                    xfrLocation.DisplayName + ")", mInfo, CancelCommandExecute).Launch();
                            }
                        }
                    }
                    else if (toolsToTransfer == null)
                    {
                        LaunchToolPicker(xfrSummary, xfrFromEmployee, xfrToEmployee, selectedTools =>
                        {
                            toolsToTransfer = selectedTools;
                            Task.Run(() => TransferCustody_Internal(
                                xfrFromEmployee: xfrFromEmployee,
                                toolsToTransfer: toolsToTransfer,
                                xfrToEmployee: xfrToEmployee));
                        });
                    }
                    else if(xfrToEmployee == null)
                    {
                        // The recipient must hold the transfer-to-employee permission at every
                        // distinct home location of the chosen tools.
                        var locationIds = toolsToTransfer.Select(t => t.HomeLocation.Id).Distinct().ToList();
                        LaunchXfrToEmployeePicker(locationIds, xfrFromEmployee, selectedEmp =>
                        {
                            xfrToEmployee = selectedEmp;
                            Task.Run(() => TransferCustody_Internal(
                                xfrFromEmployee: xfrFromEmployee,
                                toolsToTransfer: toolsToTransfer,
                                xfrToEmployee: xfrToEmployee));
                        });
                        return;
                    }
                }
                catch (Exception)
                {
                    // Cancels the dialog and then rethrows, so the surrounding error handler still
                    // sees the exception.
                    CancelCommandExecute();
                    throw;
                }
            }, 
            ConditionLocations.TransferCustody_BulkToolTask_640);
        }

        /// <summary>
        /// Fires the caller's callback before the base class finishes. Clearing it first guards
        /// against a second call invoking it again.
        /// </summary>
        protected override void OnFinished()
        {
            mFinishedCallback?.Invoke();
            mFinishedCallback = null;
            base.OnFinished();
        }
    }
}
