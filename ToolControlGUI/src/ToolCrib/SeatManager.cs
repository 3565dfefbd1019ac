/*
 * Runs the tool crib attendant's seat as an overlay. The constructor records the device and
 * attendant in the shared EventInfo, loads the applied config, reports the attendant login and
 * listens for badge scans. A badge qualifies only when the scanning employee holds
 * ManageToolCribEmployee at this device location, the signature pad check passes and no other
 * overlay is on top. A qualifying badge opens a work-location pick, and its callback creates a
 * BaseEmployeeSessionManager, which then takes over scanning. When that session exits,
 * OnEmployeeSessionDone reports completion, disposes it and resumes badge listening. Dispose must
 * run when the seat closes, to drop the scan subscription and clear EventInfo.
 */
using System;
using System.Data.Common;
using System.Windows;
using System.Windows.Input;
using Common;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.Locations.WorkLocations;
using ToolControlGUI.Shared;
using ToolControlGUI.ToolCrib.Signatures;
using ToolControlSystem;
using ToolControlSystem.LocalizedText;
using ToolControlGUI.Employees;
using ToolControlSystem.Wcf;
using System.Windows.Media.Imaging;
using ToolControlGUI.Dashboard;
using ToolControlSystem.Enums;
using ToolControlGUI.Shared.SelectorButtons;

namespace ToolControlGUI.ToolCrib
{
    /// <summary>
    /// The attendant's seat: it waits for an authorised badge, runs a work-location pick, then
    /// hosts one employee session at a time.
    /// </summary>
    public class SeatManager : AbstractOverlayVM, IDisposable
    {
        #region Fields

        /// <summary>
        /// Config applied at the device location, loaded once in the constructor and passed both to
        /// the signature pad check and to each session manager.
        /// </summary>
        readonly WcfConfig mConfig;

        #endregion Fields

        #region Properties

        public override int Padding { get; } = 10;

        public BaseEmployeeSessionManager EmployeeSessionManager
        {
            get { return mEmployeeSessionManager; }
            set 
            {
                mEmployeeSessionManager = value;
                // Raising the change lets bindings on the session manager update when a session
                // starts and again when it is set back to null.
                OnPropertyChanged(nameof(EmployeeSessionManager));
            }
        }
        BaseEmployeeSessionManager mEmployeeSessionManager;

        public WidgetManagerVM WidgetManager { get; }

        public EmployeeIdCardVM SessionEmployeeIdCardVM { get; }
        public EmployeeIdCardVM CurrentEmployeeIdCardVM { get; }
        public WorkLocationIdCardVM LocationIdCardVM { get; }

        /// <summary>
        /// Any open employee session counts as unsaved work, so closing must be confirmed.
        /// </summary>
        public override bool IsChanged { get { return EmployeeSessionManager != null; } }

        public EventLogInfo EventInfo { get { return Info.EventInfo; } }

        public ICommand CancelCommand { get; }
        public ICommand EmployeeRequestLogoutCommand { get; }

        #endregion Properties

        #region Constructor

        public SeatManager(IDisplayManagerInfo info, int deviceLocationId)
            : base(info)
        {
            // EventInfo is shared through Info. The seat writes its device and attendant here, and
            // Dispose clears it.
            Info.EventInfo.CurrentEmployeeId = Info.CurrentEmployee.Id;
            Info.EventInfo.DeviceLocationId = deviceLocationId;

            using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                conn.Open();
                Info.EventInfo.DeviceParentLocationId = (new LocationTreeDb(conn)).GetAdminAncestorId(deviceLocationId);
                // The config lookup reads EventInfo.DeviceLocationId, so the assignment above must
                // come first.
                mConfig = (new WcfConfigGetter(conn)).GetAppliedConfigForLocationId(Info.EventInfo.DeviceLocationId);
            }

            // Reports the attendant login through SeatAccessRequestor; Dispose pairs it with
            // AttendantComplete.
            SeatAccessRequestor.AttendantLoginRequest(Info);

            // The widget panel starts selected. It is deselected while a location pick or session
            // runs and reselected whenever the seat takes badges again.
            WidgetManager = new WidgetManagerVM(info, deviceLocationId)
            {
                IsSelected = true
            };


            //Set seat attendant to logged in currentemployee
            CurrentEmployeeIdCardVM = new EmployeeIdCardVM(Info, Application.Current.FindResource("Attendant_Image") as BitmapImage);
            // The attendant card shows the logged-in attendant, while the session card starts
            // empty and is filled once a session starts.
            CurrentEmployeeIdCardVM.ChangeSelectionId(Info.CurrentEmployee.Id);
            SessionEmployeeIdCardVM = new EmployeeIdCardVM(Info, null);
            LocationIdCardVM = new WorkLocationIdCardVM(Info);

            // Logout is enabled only while a session exists and runs that session's commit
            // command, so it is subject to the same one-commit-at-a-time guard as a badge commit.
            EmployeeRequestLogoutCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.SeatManager_EmployeeRequestLogoutCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = (x) => mEmployeeSessionManager != null,
                ExecuteDelegate = (x) =>
                {
                    EmployeeSessionManager?.CommitCommand.Execute(null);
                }
            };

            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.SeatManager_CancelCommand, HandlerType.DisplayOverlay_Background)
            {
                ExecuteDelegate = (x) =>
                {
                    // Cancel goes through OnFinished, so an open session triggers the save-changes
                    // prompt instead of closing at once.
                    OnFinished();
                },
                CanExecuteDelegate = (x) => true
            };            

            // Subscribed without the background-thread option that the session manager uses for
            // its own scan handler.
            Info.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnUserScanEvent);
        }
        #endregion Constructor

        #region IDisposable Support
        public void Dispose()
        {
            // Notifies the service that the attendant has left before the view models are torn
            // down.
            SeatAccessRequestor.AttendantComplete(Info);

            WidgetManager.Dispose();
            LocationIdCardVM.Dispose();
            SessionEmployeeIdCardVM.Dispose();
            CurrentEmployeeIdCardVM.Dispose();

            Info.EventInfo.Clear();
            Info.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnUserScanEvent);
        }
        #endregion IDisposable Support

        protected override void OnFinished()
        {
            Log.Write("User input");
            if (IsChanged)
            {
                Log.Write("Unsaved changes, asking user to confirm close");
                // The answer arrives in OnDiscardChangesDialogResult; a refusal leaves the seat
                // and its session open.
                DialogOverlayVMFactory.Create(DialogOverlayOptions.SaveChangesPrompt, Info, OnDiscardChangesDialogResult).Launch();
            }
            else
            {
                Dispose();
                base.OnFinished();
            }
        }

        protected void OnDiscardChangesDialogResult(bool discardChanges)
        {
            Log.Write($"User response to discard: {discardChanges}");
            if (discardChanges)
            {
                // Discarding still goes through session completion with no signature, which ends
                // the session at the service.
                OnEmployeeSessionDone(null);
                // OnEmployeeSessionDone has just resubscribed the badge handler and reselected the
                // widget panel; Dispose unsubscribes the handler again before the overlay closes.
                Dispose();
                base.OnFinished();
            }
        }

        private void OnUserScanEvent(UserScanData scan)
        {
            // Badges are ignored while a session is open; the session manager handles those scans.
            if (String.IsNullOrWhiteSpace(scan.ScanValue) || EmployeeSessionManager != null)
            {
                return;
            }
            // Get wraps the lambda and the trailing call runs it at once, so failures are reported
            // under this condition location.
            Info.ErrorHandlerFactory.Get(() =>
            {
                using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
                {
                    conn.Open();
                    // An unknown badge falls through with no sound and no action.
                    var employee = new EmployeeDb(conn).GetByBadge(scan.ScanValue);
                    if (employee != null)
                    {
                        // Another overlay is on top, so a prompt sound plays instead of starting a
                        // session.
                        if (Info.IsOverlayShowing(this))
                        {
                            Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.InputRequired));
                        }
                        else if (new ProfileDb(conn).GetEmployeeCombinedPermissions(employee.Id, Info.EventInfo.DeviceLocationId)[(int)Permissions.ManageToolCribEmployee] && (TopazSignaturePadHelper.CheckConnection(Info, mConfig)))
                        {
                            // Unsubscribes before the location picker opens, so further badges
                            // cannot start a second pick. Every path below subscribes again.
                            Info.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnUserScanEvent);
                            // The pick is only started when the permission flag, indexed by the
                            // Permissions value, is set and the signature pad check succeeds.
                            WidgetManager.IsSelected = false;
                            // The select manager is not stored; it reports back through
                            // OnWorkLocationSelectComplete.
                            new WorkLocationSelectManager(Info, Info.EventInfo.DeviceLocationId, employee, Info.EventInfo.DeviceParentLocationId, OnWorkLocationSelectComplete, true, 0);
                        }
                        else
                        {
                            // Played when the badge lacks the permission at this device location
                            // or the signature pad check fails; scanning stays subscribed.
                            Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.AccessDenied));
                        }
                    }
                }
            }, ConditionLocations.SeatManager_OnUserScanEventd)();
        }

        private void OnWorkLocationSelectComplete(WcfEmployee employee, int? workLocationParentId, WcfLocation workLocation, WcfLocationGeneric locationGeneric, string workOrder)
        {
            // A null employee ends the pick with no session: an error sound, then scanning and
            // widget selection are restored.
            if (employee != null)
            {
                Info.ErrorHandlerFactory.Get(() =>
                {
                    try
                    {
                        // StartSession must come before SeatSessionStart, which reads the location
                        // from EventInfo.
                        Info.EventInfo.StartSession(workLocationParentId, workLocation, locationGeneric, workOrder);
                        // -1 stands for no work location on the card; the same value clears it
                        // when the session ends.
                        LocationIdCardVM.ChangeSelection(workLocation?.Id ?? -1, locationGeneric?.Id, workOrder);
                        SeatAccessRequestor.SeatSessionStart(Info, employee.Id);
                        SessionEmployeeIdCardVM.ChangeSelectionId(employee.Id);

                        // The session manager exits through OnEmployeeSessionDone, which receives
                        // the signature string from a successful commit.
                        EmployeeSessionManager = new BaseEmployeeSessionManager(Info, OnEmployeeSessionDone, employee, Info.EventInfo.DeviceLocationId, mConfig);
                        // EventInfo keeps the same reference, but StartSession changed its
                        // contents, so the change is raised by name to refresh bindings.
                        OnPropertyChanged(nameof(EventInfo));

                        Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Welcome, $"{employee.FirstName} {employee.LastName}"));
                    }
                    catch (Exception)
                    {
                        Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Error));
                        // On failure, scanning and the widget selection come back before
                        // rethrowing, or the seat would stop taking badges.
                        Info.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnUserScanEvent);
                        WidgetManager.IsSelected = true;
                        // The bare throw keeps the original stack, so the wrapping handler reports
                        // the real failure.
                        throw;
                    }
                }, ConditionLocations.SeatManager_OnWorkLocationSelectComplete)();
            }
            else
            {
                Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Error));
                Info.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnUserScanEvent);
                WidgetManager.IsSelected = true;
            }
        }

        /// <summary>
        /// Completion is sent to the service first, then the manager is disposed so it stops
        /// handling scans, then the seat takes badges again.
        /// </summary>
        private void OnEmployeeSessionDone(string sigString)
        {
            SeatAccessRequestor.SeatSessionComplete(Info, sigString);
            EmployeeSessionManager.Dispose();
            EmployeeSessionManager = null;
            Info.EventInfo.EndSession();
            // Both cards are reset with -1, the same empty state used before a session starts.
            LocationIdCardVM.ChangeSelectionId(-1);

            SessionEmployeeIdCardVM.ChangeSelectionId(-1);

            OnPropertyChanged(nameof(EventInfo));

            // Pairs with the unsubscribe made before the location pick, so the seat listens for
            // the next attendant-authorised badge.
            Info.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnUserScanEvent);
            WidgetManager.IsSelected = true;
        }
    }
}
