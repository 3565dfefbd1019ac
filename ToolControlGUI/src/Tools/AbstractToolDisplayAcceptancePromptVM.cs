/*
 * A base overlay that shows one tool with instructions and offers accept, change-status and
 * decline buttons, and also closes on a badge scan. Activate reads the tool's location path and
 * two user-defined field titles from the database and fills the ID card. It then tells the scan
 * system to ignore ordinary scans and subscribes to user scans on a background thread. OnFinished
 * reverses both steps, so it relies on Activate having run first. Each scan is looked up by badge,
 * and the matching employee goes to UserScanHandler. Subclasses supply the tool image and the
 * condition location used when a scan fails.
 */
using System;
using System.Data.Common;
using System.Windows.Input;
using System.Windows.Media;
using Common;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Update;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    public abstract class AbstractToolDisplayAcceptancePromptVM : AbstractStandardDeviceOverlayVM
    {
        public ICommand AcceptCommand { get; }
        public ICommand ChangeStatusCommand { get; }
        public ICommand DeclineCommand { get; }

        /// <summary>
        /// Shows the tool with the given instructions; the status button runs statusExecute, and is
        /// off when there is none. The decline button reads declineTextOverride, or Decline.
        /// </summary>
        protected AbstractToolDisplayAcceptancePromptVM(IDisplayManagerInfo info, ToolDisplay toolDisplay, Action<OverlayFinishTypes> onFinishedCallback,
            Action statusExecute, string instructions, string declineTextOverride = null, int inactivityTimeoutSecs = 0)
            : base(instructions, info, HelpMenuKey.Undefined, false, inactivityTimeoutSecs, false, onFinishedCallback)
        {
            ToolDisplay = toolDisplay;
            Instructions = instructions;
            DeclineButtonText = declineTextOverride ?? GUIStrings.Decline;
            IdCard = new ToolIdCardVM(info);

            // The base accept action only plays the review sound with the instruction text and
            // does not finish the overlay; subclasses override AcceptCommandExecute to do more.
            AcceptCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.FinishClick)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => AcceptCommandExecute()
            };
            // The lambda captures the constructor's statusExecute, so a null action leaves this
            // button disabled rather than throwing when pressed.
            ChangeStatusCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolChangeStatus_AddStatus)
            {
                CanExecuteDelegate = x => statusExecute != null,
                ExecuteDelegate = x => statusExecute()
            };
            DeclineCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.CancelOverlayCommand)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => DeclineCommandExecute()
            };
        }

        public string Instructions
        {
            get => mInstructions;
            set
            {
                mInstructions = value;
                OnPropertyChanged(nameof(Instructions));
            }
        }

        public string DeclineButtonText { get; }

        public string UserDefinedFieldTitle01 { get; private set; }
        public string UserDefinedFieldTitle02 { get; private set; }

        public WcfTool Tool => ToolDisplay.ToolInfo;

        public ToolDisplay ToolDisplay { get; }

        public ToolIdCardVM IdCard { get; }

        public ImageSource DisplayImage
        {
            get
            {
                // The image is built on first read. A null result from GetImage is requested again
                // on every later read, and this lazy load raises no change notification.
                if (mDisplayImage == null)
                {
                    mDisplayImage = GetImage();
                }

                return mDisplayImage;
            }
            protected set
            {
                mDisplayImage = value;
                OnPropertyChanged(nameof(DisplayImage));
            }
        }

        public string AdditionalInfo
        {
            get => mAdditionalInfo;
            protected set
            {
                mAdditionalInfo = value;
                OnPropertyChanged(nameof(AdditionalInfo));
            }
        }

        protected abstract ImageSource GetImage();
        

        public override void Activate()
        {
            string locationPath = string.Empty;
            using (var dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                dbConnection.Open();
                // The path is built from both the home and the device location IDs of the tool and
                // is passed to the ID card below.
                locationPath = new LocationTreeDb(dbConnection).GetLocationPath(Tool.HomeLocationID, Tool.DeviceLocationID);
                var userDefinedFields = new ServiceParametersDb(dbConnection).GetUserDefinedFieldTitles();
                // This assumes at least two titles are returned; a shorter list throws here before
                // the ID card or the scan subscription are set up.
                UserDefinedFieldTitle01 = userDefinedFields[0];
                UserDefinedFieldTitle02 = userDefinedFields[1];
            }

            // The ID card is given the master tool rather than this display's own tool.
            IdCard.ChangeSelection(ToolDisplay.MasterTool, locationPath);

            // Scans are muted before the subscription is made. Subscribing with
            // keepSubscriberReferenceAlive true holds a strong reference, so the Unsubscribe in
            // OnFinished is what releases this view model.
            Info.EventManager.GetEvent<UserScanIgnoreEvent>().Publish(true);
            Info.EventManager.GetEvent<UserScanReceivedEvent>()
                .Subscribe(OnUserScanReceived, ThreadOption.BackgroundThread, true);
        }

        protected override void OnFinished()
        {
            // The handler is removed before scans are re-enabled, and the base finish runs last,
            // after both are done.
            Info.EventManager
                .GetEvent<UserScanReceivedEvent>()
                .Unsubscribe(OnUserScanReceived);
            Info.EventManager
                .GetEvent<UserScanIgnoreEvent>()
                .Publish(false);
            base.OnFinished();
        }

        protected virtual void AcceptCommandExecute()
        {
            Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ReviewToolStatus, Instructions, SoundInfo.PlayOptions.Once));
        }

        protected virtual void DeclineCommandExecute()
        {
            // FinishType is set before OnFinished so the finish callback sees
            // Cancelled_NoFurtherActionsRequired.
            FinishType = OverlayFinishTypes.Cancelled_NoFurtherActionsRequired;
            Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.DeclinedToViewToolStatus, null, SoundInfo.PlayOptions.Once));
            OnFinished();
        }

        private void OnUserScanReceived(UserScanData data)
        {
            // The lock guards only the check-and-set of the busy flag. A scan that arrives while
            // another is being handled is logged and dropped, not queued.
            lock (mUserScanLockObject)
            {
                if (mUserScanBusy)
                {
                    Log.Write("User scan received while processing the previous scan ... ignoring: " + data.LogInfo());
                    return;
                }

                mUserScanBusy = true;
            }

            // Errors from the lookup or the handler are reported under the subclass's condition
            // location. A badge that matches no employee does nothing.
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocation_OnUserScanReceived, Info, () =>
            {
                Log.Write("User input");
                using (DbConnection connection = DalFactory.GetDbConnection(Info.DbConnectionString))
                {
                    connection.Open();
                    WcfEmployee employee = new EmployeeDb(connection, false).GetByBadge(data.ScanValue);

                    if (employee != null)
                    {
                        UserScanHandler(connection, employee);
                    }
                }
            });

            // The flag is cleared after the handler returns, which lets the next scan through.
            mUserScanBusy = false;
        }

        protected abstract ConditionLocations ConditionLocation_OnUserScanReceived { get; }

        /// <summary>
        /// By default only the current employee's own badge acts: it closes the overlay with
        /// FinishType Cancelled. Any other employee is ignored unless a subclass overrides this
        /// method.
        /// </summary>
        protected virtual void UserScanHandler(DbConnection dbConnection, WcfEmployee employee)
        {
            if (employee.Id == Info.CurrentEmployee.Id)
            {
                FinishType = OverlayFinishTypes.Cancelled;
                OnFinished();
            }
        }

        private string mInstructions;
        private ImageSource mDisplayImage;
        private string mAdditionalInfo;
        private bool mUserScanBusy = false;
        private readonly object mUserScanLockObject = new object();
    }


}
