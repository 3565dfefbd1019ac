/*
 * Backs an overlay that creates, edits, deletes or completes the process of one personal tool.
 * LoadDataFromService fetches the tool and any in-process record from the service, decides the
 * edit permission, loads status types if none were supplied, and then builds the view model. Any
 * property change on the tool sets CanFinish. FinishRequest turns that into a save through
 * PersonalToolGuiUpdater, which also reports the result to the saved callback. Completing a
 * process asks for confirmation and then about unsaved changes. FinishedCallback, used by delete
 * to close the overlay, is set only by LaunchInOverlay.
 */
using System;
using Common;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Windows.Input;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlGUI.ServiceInterface;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlGUI.Tools;
using ToolControlOperations.EventLog;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.PersonalTools
{
    public class PersonalToolsEditorVM : NotifyPropertyChangedBase, IStandardOverlayContent, IDisposable
    {
        private readonly IDisplayManagerInfo mInfo;
        private readonly List<WcfStatusType> mStatusTypes;
        private WcfPersonalTool mPersonalTool;
        private WcfToolInProcess mToolInProcess;
        private bool mIsInProcess;
        /// <summary>
        /// Receives the first tool in the updater's Update list after each successful save.
        /// </summary>
        private readonly System.Action<WcfPersonalTool> mSavedCallback;

        /// <summary>
        /// Set only by the constructor that builds a new tool; while true, delete is unavailable.
        /// </summary>
        public bool CreatingTool { get; }

        public event System.Action UpdateInfoRequested;

        public WcfPersonalTool PersonalTool
        {
            get { return mPersonalTool; }
            // Moving the change handler from the old object to the new one means only the current
            // tool can mark CanFinish, and any change to its properties sets it true.
            private set
            {
                if (mPersonalTool != null)
                {
                    RemovePropertyChangeHandler(mPersonalTool);
                }

                mPersonalTool = value;

                if (mPersonalTool != null)
                {
                    AddPropertyChangeHandler(mPersonalTool, () =>
                    {
                        CanFinish = true;
                    });
                }

                OnPropertyChanged(nameof(PersonalTool));
                // StatusesDisplayString depends on the tool, so its change is raised together with
                // it.
                OnPropertyChanged(nameof(StatusesDisplayString));
            }
        }

        public string StatusesDisplayString
        {
            // Each status value is matched to the status type with the same Id, and the names are
            // joined with ", ". For example, statuses 2 and 5 show as type 2's name, a comma, then
            // type 5's name.
            get { return string.Join(", ", PersonalTool.Statuses.Select(s => mStatusTypes.First(st => st.Id == (int)s).NameText) ); }
        }

        public WcfToolInProcess ToolInProcess
        {
            get { return mToolInProcess; }
            set
            {
                mToolInProcess = value;
                OnPropertyChanged(nameof(ToolInProcess));
                // IsInProcess follows whether a record exists, and it raises a change only when
                // the value actually flips.
                IsInProcess = value != null;
            }
        }

        public bool IsInProcess
        {
            get { return mIsInProcess; }
            set
            {
                if (mIsInProcess != value)
                {
                    mIsInProcess = value;
                    OnPropertyChanged(nameof(IsInProcess));
                }
            }
        }

        public bool CanEditInfo { get; }

        public ICommand CompleteProcessCommand { get; }

        public Action FinishedCallback { get; set; }

        public void LaunchInOverlay()
        {
            StandardOverlayVM overlay = new StandardOverlayVM(mInfo, ToolControlSystem.LocalizedText.GUIStrings.Editing + ": " + ToolControlSystem.LocalizedText.GUIStrings.PersonalTool, this);
            overlay.Launch();
            // FinishedCallback exists only after this call; invoking it runs the overlay's finish
            // command.
            FinishedCallback = new Action(() =>
            {
                overlay.FinishCommand.Execute(null);
            });
        }

        /// <summary>
        /// Returns null when no tool was obtained from the service. Otherwise the in-process record
        /// and the edit permission shape what the editor allows.
        /// </summary>
        public static PersonalToolsEditorVM LoadDataFromService(IDisplayManagerInfo info, int personalToolId, List<WcfStatusType> statusTypes = null, System.Action<WcfPersonalTool> savedCallback = null)
        {
            WcfPersonalTool personalTool = null;
            WcfToolInProcess tip = null;

            ServiceOperationWrapper.TryServiceOp_Exception(info, ConditionLocations.PersonalTool_OverlayVM_MakeEditor_Fail, () =>
            {
                personalTool = info.ServiceInterface.GetPersonalTool(personalToolId);
                if (personalTool != null)
                {
                    // The in-process record is requested only for a tool that exists.
                    tip = info.ServiceInterface.GetToolInProcessByPersonalToolId(personalToolId);
                }
            });

            if (personalTool == null)
            {
                return null;
            }

            // we want the above to get data, then open the db conn, not vice-versa. This is a cheat just for the permission thing,
            // but it also kind of makes sense since we already have the data from the service.
            bool editPermission = false;
            // An owner may edit a tool that is not in process without a database permission check.
            // In that case a connection is opened only to load the status types when none were passed.
            if (tip == null && info.CurrentEmployee.Id == personalTool.OwnerId)
            {
                editPermission = true;

                // Without a connection string, statusTypes stays as passed, which may be null.
                if (statusTypes == null && info.DbConnectionString != null)
                {
                    using (DbConnection conn = DalFactory.GetDbConnection(info.DbConnectionString))
                    {
                        conn.Open();
                        statusTypes = new WcfStatusTypeGetter(conn).GetAll();
                    }
                }
            }
            else
            if (info.DbConnectionString != null)
            {
                using (DbConnection conn = DalFactory.GetDbConnection(info.DbConnectionString))
                {
                    conn.Open();

                    LocationTreeDb ltDb = new LocationTreeDb(conn);

                    // Fallback chain for the location: the in-process location, then the owner's
                    // home location, then the root location. For example, with no in-process
                    // record and no owner found, the check runs against ROOT_LOCATION_ID.
                    int targetLocationId = tip?.LocationId ?? new WcfEmployeeGetter(conn).GetByPrimaryKey(personalTool.OwnerId)?.HomeLocationId ?? EventLog.ROOT_LOCATION_ID;
                    editPermission = ltDb.PermissionCheck(info.CurrentEmployee.Id, targetLocationId, Permissions.EditTool);

                    if (statusTypes == null)
                    {
                        statusTypes = new WcfStatusTypeGetter(conn).GetAll();
                    }
                }
            }

            return new PersonalToolsEditorVM(info, personalTool, editPermission, tip, statusTypes, savedCallback);
        }

        /// <summary>
        /// A new tool gets Id -1 and is editable, with no in-process record.
        /// </summary>
        public PersonalToolsEditorVM(IDisplayManagerInfo info, int ownerId, string ownerDisplayName, List<WcfStatusType> statusTypes, System.Action<WcfPersonalTool> savedCallback = null)
          : this(info, new WcfPersonalTool { Id = -1, OwnerId = ownerId, OwnerDisplayName = ownerDisplayName }, true, null, statusTypes, savedCallback)
        {
            CreatingTool = true;
        }

        public PersonalToolsEditorVM(IDisplayManagerInfo info, WcfPersonalTool personalTool, bool canEditInfo, WcfToolInProcess toolInProcess, List<WcfStatusType> statusTypes, System.Action<WcfPersonalTool> savedCallback = null)
        {
            mInfo = info;
            // mStatusTypes is assigned before PersonalTool because the setter raises the change
            // for StatusesDisplayString, which reads it.
            mStatusTypes = statusTypes;
            PersonalTool = personalTool;
            CanEditInfo = canEditInfo;
            ToolInProcess = toolInProcess;
            mSavedCallback = savedCallback;

            CompleteProcessCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.PersonalTool_OverlayVM_BtnCompleteProcess_Command, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => CanCompleteProcessCommandExecute(),
                ExecuteDelegate = x => CompleteProcessCommandExecute()
            };

            DeleteToolCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.PersonalTool_OverlayVM_BtnDelete_Command, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => CanDeleteToolCommandExecute(),
                ExecuteDelegate = x => DeleteToolCommandExecute()
            };
        }

        public void Dispose()
        {
            // Detaches the handler so the tool object no longer reaches this view model.
            RemovePropertyChangeHandler(mPersonalTool);
        }

        /// <summary>
        /// success becomes true only if the whole block runs without error. The updater gets false
        /// here and true in delete, and CanFinish is reset only after a save that went through.
        /// </summary>
        private bool SaveChanges()
        {
            bool success = false;
            
            mInfo.ErrorHandlerFactory.Invoke(() =>
            {
                PersonalToolGuiUpdater updater = new PersonalToolGuiUpdater(new List<WcfPersonalTool> { PersonalTool }, false);
                updater.SendUpdateToService(mInfo);
                mSavedCallback?.Invoke(updater.Update.First());

                success = true;
                CanFinish = false;
            }, ConditionLocations.PersonalTool_OverlayVM_SaveChanges_Fail);

            return success;
        }

        private bool CanCompleteProcessCommandExecute()
        {
            // Completing the process is allowed whenever editing is.
            return CanEditInfo;
        }

        private void CompleteProcessCommandExecute()
        {
            DialogOverlayVM dialog = new DialogOverlayVM(ToolControlSystem.LocalizedText.GUIStrings.AreYouSure, mInfo,
                    mInfo.ErrorHandlerFactory.Get<bool>(answer =>
                    {
                        if (answer)
                        {
                            // Only a yes answer moves on to the unsaved-changes check.
                            CheckForUnsavedChangesBeforeComplete();
                        }
                    }, ConditionLocations.PersonalTool_OverlayVM_BtnCompleteProcess_AreYouSure)
                );
            dialog.Launch();
        }

        private void CheckForUnsavedChangesBeforeComplete()
        {
            // CanFinish is true when the tool has changed since the last successful save.
            if (CanFinish)
            {
                DialogOverlayVM dialog = new DialogOverlayVM(ToolControlSystem.LocalizedText.GUIStrings.UnsavedChangesWarning + " " + ToolControlSystem.LocalizedText.GUIStrings.SavePrompt, mInfo,
                    mInfo.ErrorHandlerFactory.Get<bool>(answer =>
                    {
                        if (answer)
                        {
                            // A yes answer saves and then completes. A no answer cancels the
                            // completion entirely and only shows a message.
                            SaveChanges();
                            CompleteProcess_Execute();
                        }
                        else
                        {
                            MessageOverlayVM msgOverlay = new MessageOverlayVM(ToolControlSystem.LocalizedText.GUIStrings.Cancelled, mInfo);
                            msgOverlay.Launch();
                        }
                    }, ConditionLocations.PersonalTool_OverlayVM_BtnCompleteProcess_CheckForUnsavedChanges)
                );
                dialog.Launch();
            }
            else
            {
                CompleteProcess_Execute();
            }
        }

        private void CompleteProcess_Execute()
        {
            ServiceOperationWrapper.TryServiceOp_Exception(mInfo, ConditionLocations.PersonalTool_OverlayVM_CompleteProcess_Fail, () =>
            {
                // Only this tool's id is sent. The tool is then reloaded through the property, so
                // the change handler moves to the fresh object.
                mInfo.ServiceInterface.CompleteToolProcesses(null, new List<int> { PersonalTool.Id }, mInfo.GuiType.IsInDevicesTable());

                PersonalTool = mInfo.ServiceInterface.GetPersonalTool(PersonalTool.Id);
            });

            // Clearing the record sets IsInProcess false, which can make delete available again.
            ToolInProcess = null;

            MessageOverlayVM message = new MessageOverlayVM(ToolControlSystem.LocalizedText.GUIStrings.Success, mInfo);
            message.Launch();
        }

        public ICommand DeleteToolCommand { get; }

        private bool CanDeleteToolCommandExecute()
        {
            // Delete is allowed only for an editable, existing tool that is not in process.
            return CanEditInfo && !IsInProcess && !CreatingTool;
        }

        private void DeleteToolCommandExecute()
        {
            DialogOverlayVM makeSure = new DialogOverlayVM(ToolControlSystem.LocalizedText.GUIStrings.AreYouSure, mInfo,
                mInfo.ErrorHandlerFactory.Get<bool>(accepted =>
                {
                    if (accepted)
                    {
                        mInfo.ErrorHandlerFactory.Invoke(() =>
                        {
                            PersonalToolGuiUpdater updater = new PersonalToolGuiUpdater(new List<WcfPersonalTool> { PersonalTool }, true);
                            updater.SendUpdateToService(mInfo);

                            // Closes the overlay when LaunchInOverlay set the callback; otherwise
                            // nothing happens.
                            FinishedCallback?.Invoke();
                        }, ConditionLocations.PersonalTool_OverlayVM_BtnDelete_AreYouSure);
                    }
                }, ConditionLocations.PersonalTool_OverlayVM_BtnDelete_AreYouSure)
            );
            makeSure.Launch();
        }

        public bool CanFinish { get; private set; }

        public bool FinishRequest()
        {
            // Finishing is a save, and the overlay gets the save result.
            return SaveChanges();
        }

        public bool CanCancel => true;

        public bool CancelRequest()
        {
            // Cancelling is always accepted and sends nothing to the service.
            return true;
        }
    }
}
