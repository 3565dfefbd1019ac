/*
 * Runs first-start configuration for a device or tool crib: choosing between a new serial number,
 * a fixed serial or a legacy data import, then sending the device on to network setup and the
 * service join. Every step is driven by overlay callbacks published through the mediator's event
 * manager, so control passes from one dialog's response handler to the next rather than returning
 * to the caller. Persistent state lives in the database reached through the mediator's connection
 * string and in the mediator's DeviceParameters. Each path ends by publishing a window
 * reinitialise request, so startup checks run again, or by a shutdown request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Transactions;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlDevice.Hardware.Locker;
using ToolControlDevice.Hardware.Toolbox.DrawerTraining;
using ToolControlDevice.OverlayControls;
using ToolControlDevice.ServiceInterface;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.Devices;
using ToolControlGUI.Shared.FileManagement;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice
{
    public class NewDeviceSetup
    {
        private readonly Mediator mMediator;

        public NewDeviceSetup(Mediator mediator)
        {
            mMediator = mediator;
        }

        /// <summary>
        /// Returns true when the serial number is missing, a resume-join token is pending, or no
        /// service URL is stored. For example, serial set, token null and URL set gives !(true
        /// &amp;&amp; true) || false, which is false; the same serial with a token set gives true.
        /// </summary>
        public bool RequiresSetup()
        {
            var requiresSetup = !(mMediator.DeviceParameters.SerialNumber != null && mMediator.DeviceParameters.ResumeJoinServiceToken == null) 
                                || mMediator.DeviceParameters.ServiceUrl == null;
            return requiresSetup;
        }

        /// <summary>
        /// Meant to be called after RequiresSetup returns true; the final error branch is exactly
        /// the combination for which RequiresSetup returns false.
        /// </summary>
        public void StartSetupProcess()
        {
            if (mMediator.DeviceParameters.SerialNumber == null)
            {
                Common.Log.Write("No device serial number found.  Prompting user to select setup procedure.");
                PromptUserForNewDeviceProcessType();
            }
            else
            {
                // Runs only once a serial number exists, before either service-join path.
                mMediator.PostSerialNumberValidateInitLoad();

                if (mMediator.DeviceParameters.ResumeJoinServiceToken != null)
                {
                    Common.Log.Write("Resume service join token found.  Prompting user to select action");
                    mMediator.EventManager.GetEvent<OverlayRequestEvent>().Publish(new DialogOverlayVM(GUIStrings.ServiceJoinResumeAfterRestartPrompt, mMediator,
                        OnRejoinServiceResponse));
                }
                else if (mMediator.DeviceParameters.ServiceUrl == null)
                {
                    // The device GUI configures networking first; other GUI types go straight to
                    // the join service.
                    if (mMediator.GuiType == GuiTypes.Device)
                    {
                        Common.Log.Write("No service url found.  Launching network setup menu prior to join service process");
                        LaunchNetworkSetupMenu();
                    }
                    else
                    {
                        Common.Log.Write("No service url found.  Launching join service process");
                        LaunchJoinService(null);
                    }
                }
                else
                {
                    Common.Log.Write(Common.Log.Type.Error, "Device setup was called with no tasks.  Will post message and shutdown");
                    mMediator.EventManager.GetEvent<OverlayRequestEvent>().Publish(new ErrorMessageOverlayVM(
                        new ToolControlException(new ConditionInfo(ConditionCodes.UndefinedError, ConditionLocations.CDevicePreconditionsMet)),
                        mMediator, () => Shutdown("Unhandled device setup condition")));
                }
            }
        }

        /// <summary>
        /// Entry point of the serial-number paths, and the place every cancel, refusal or failure
        /// in those paths returns to.
        /// </summary>
        private void PromptUserForNewDeviceProcessType()
        {
            if (mMediator.GuiType == GuiTypes.ToolCrib)
            {
                mMediator.EventManager.GetEvent<OverlayRequestEvent>().Publish(new DialogOverlayVM(GUIStrings.ToolCrib + ": " + GUIStrings.Initializing, mMediator,
                    OnToolCribNewOrRestoreResponse, GUIStrings.New, GUIStrings.Restore));
            }
            else
            {
                mMediator.EventManager.GetEvent<OverlayRequestEvent>().Publish(new DialogOverlayVM(GUIStrings.MissingDeviceSerialNumberStartupPrompt + "  " + GUIStrings.SelectOptionPrompt, mMediator,
                    OnDeviceNewOrImportResponse, GUIStrings.New, GUIStrings.Import));
            }
        }

        private void OnToolCribNewOrRestoreResponse(bool answer)
        {
            Common.Log.Write($"User selected {answer}");

            // A true answer stores this fixed serial number without keyboard entry; false opens
            // the serial number keyboard.
            if (answer)
            {
                OnSerialNumberEntered("Z99AA000");
            }
            else
            {
                PromptUserToEnterNewSerialNumber();
            }
        }

        private void OnDeviceNewOrImportResponse(bool answer)
        {
            Common.Log.Write("User selected " + (answer ? "new" : "import"));
            if (answer)
            {
                PromptUserToEnterNewSerialNumber();
            }
            else
            {
                // The picker is given "sn.bin" as its file argument; only the chosen file's
                // directory is used later, as the source of the legacy data.
                mMediator.EventManager.GetEvent<OverlayRequestEvent>().Publish(new FilePickerOverlayVM(GUIStrings.Select + ": " + GUIStrings.Data, FilePickerTypes.LegacyDeviceImportData, true, 
                    OnImportDataSelected, mMediator, "sn.bin"));
            }
        }

        private void OnImportDataSelected(string selectedFile)
        {
            Common.Log.Write("User selected " + selectedFile);
            // A cancelled or empty selection returns to the first prompt instead of failing.
            if (string.IsNullOrEmpty(selectedFile))
            {
                PromptUserForNewDeviceProcessType();
            }
            else
            {
                // Errors from reading or validating the import are displayed by the helper, with
                // the first prompt also passed as the follow-up action.
                ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.CNewDeviceSetup, mMediator, () => ImportLegacyDataPreCheck(selectedFile), PromptUserForNewDeviceProcessType);
            }
        }

        private void ImportLegacyDataPreCheck(string selectedFile)
        {
            var importDirectoryPath = Path.GetDirectoryName(selectedFile);
            // Every legacy file is read from the selected file's directory.
            var legacyData = MigrationLegacy.Serializer.ReadFromFiles(importDirectoryPath);
            var sn = legacyData.SerialNumber;
            ValidateSerialNumber(sn, ConditionLocations.CNewDeviceSetup);

            Common.Log.Write("Extracted serial number " + sn + " from legacy import data. Asking user for confirm.");
            var deviceInfo = SerialNumberValidator.GetDeviceInfoFromSerialNumber(sn);

            // The confirm callback captures the directory and parsed data, so the import reuses
            // them without reading the files again.
            mMediator.EventManager.GetEvent<OverlayRequestEvent>().Publish(new DialogOverlayVM(GUIStrings.Confirm + ": " + GUIStrings.Import + ":\n"
                                           + sn + "\n" + deviceInfo.DefaultDescription, mMediator, x => OnLegacyImportDataConfirmResponse(x, importDirectoryPath, legacyData), 
                                           GUIStrings.Yes, GUIStrings.No));
        }

        private void OnLegacyImportDataConfirmResponse(bool confirmed, string importPath, MigrationLegacy.LegacyClasses.LegacyData legacyData)
        {
            Common.Log.Write($"User selected {confirmed}");
            if (!confirmed)
            {
                PromptUserForNewDeviceProcessType();
            }
            else
            {
                // The import runs behind a please-wait overlay; the callback given here, which
                // ignores its argument, resets setup through ImportLegacyDataFailureRecovery.
                mMediator.EventManager.GetEvent<OverlayRequestEvent>().Publish(
                    new PleaseWaitVM(() => ImportLegacyData(importPath, legacyData), GUIStrings.Importing, mMediator, 
                    null, _ => ImportLegacyDataFailureRecovery(), true));
            }
        }

        /// <summary>
        /// The serial number is stored and the initial load run before the importers, since they
        /// work against the newly created device tables and the mediator's loaded state.
        /// </summary>
        private void ImportLegacyData(string importPath, MigrationLegacy.LegacyClasses.LegacyData legacyData)
        {
            StoreNewSerialNumber(legacyData.SerialNumber);
            mMediator.PostSerialNumberValidateInitLoad();

            WcfEmployee restoreTo; 
            
            using (var connection = DalFactory.GetDbConnection(mMediator.DbConnectionString))
            {
                connection.Open();
                // First() throws if the employee table is empty, which fails the import and
                // triggers the recovery path; the first listed employee becomes the current
                // employee for the restored data.
                restoreTo = new EmployeeDb(connection, false).GetListOfAll().First();
            }
            mMediator.SetCurrentEmployee(restoreTo);

            string endMessage;
            // Optical toolboxes import drawer training from three subfolders of the import
            // directory; RFID cabinets import tools; any other location type throws and so goes to
            // failure recovery.
            switch (mMediator.DeviceLocation.LocationType)
            {
                case LocationTypes.OpticalToolBox:
                    endMessage = LegacyTrainingImporter.ImportTrainingData(legacyData, mMediator, Path.Combine(importPath, "AlignedFoamFiles"), 
                        Path.Combine(importPath, "UnalignedFoamFiles"), 
                        Path.Combine(importPath, "DrawerImages"));
                    break;
                case LocationTypes.RfidCabinet:
                    endMessage = LegacyToolImporter.ImportTrainingData(legacyData, mMediator);
                    break;
                default:
                    throw new NotImplementedException($"Device type {mMediator.DeviceLocation.LocationType} not implemented");
            }

            // Clear gui and wait for user to click ok then restart in either case.
            mMediator.EventManager.GetEvent<OverlayRequestEvent>().Publish(new MessageOverlayVM(endMessage, mMediator,
                () =>
                {
                    mMediator.EventManager.GetEvent<WindowReinitializeRequestEvent>().Publish(new ReinitCustomInfo());
                }));
        }

        /// <summary>
        /// Clears the stored serial number so an interrupted import does not leave the device
        /// looking set up, then starts over at the first prompt.
        /// </summary>
        private void ImportLegacyDataFailureRecovery() // Restore to fresh setup screens
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.CLegacyImportFailureEvent, mMediator, 
                () =>
                {
                    using (var connection = DalFactory.GetDbConnection(mMediator.DbConnectionString))
                    {
                        connection.Open();
                        new DeviceParametersDb(connection).UpdateSingleParameter(ParameterNamesDevice.SerialNumber, null, null, null, null, null, false);
                    }
                    PromptUserForNewDeviceProcessType();
                }, PromptUserForNewDeviceProcessType);
        }

        private void PromptUserToEnterNewSerialNumber()
        {
            // The keyboard accepts at most 8 characters and checks complete and partial input with
            // the serial number validators.
            mMediator.EventManager.GetEvent<OverlayRequestEvent>().Publish(new TouchScreenKeyboardOverlayVM(mMediator, TouchScreenKeyboardKeySets.SerialNumberEntry, GUIStrings.SerialNumberEnter,
                "", OnSerialNumberEntered, 8, SerialNumberValidator.IsValidSerialNumber, SerialNumberValidator.IsValidSerialNumberFragment));
        }

        /// <summary>
        /// Throws a validation exception when the format is invalid or when the serial's device
        /// type does not match the GUI: a tool crib serial on the device GUI, or a non-tool-crib
        /// serial on the tool crib GUI.
        /// </summary>
        private void ValidateSerialNumber(string newSerialNumber, ConditionLocations location)
        {
            if (!SerialNumberValidator.IsValidSerialNumber(newSerialNumber))
            {
                throw new ToolControlValidationException(location,
                        new List<ValidationError> { new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.SerialNumber, newSerialNumber, null) });
            }
            // Format is checked first, because the device type can only be derived from a
            // well-formed serial number.
            var serialDevice = SerialNumberValidator.GetDeviceInfoFromSerialNumber(newSerialNumber).Type;
            if (serialDevice == LocationTypes.ToolCrib)
            {
                if (mMediator.GuiType == GuiTypes.Device)
                {
                    Common.Log.Write(Common.Log.Type.Error, "User entered toolcrib serial number for Device Gui.");
                    throw new ToolControlValidationException(location,
                        new List<ValidationError> { new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.SerialNumber, newSerialNumber, GUIStrings.Device) });
                }
            }
            else if (mMediator.GuiType == GuiTypes.ToolCrib)
            {
                Common.Log.Write(Common.Log.Type.Error, "User entered device serial number for Toolcrib Gui.");
                throw new ToolControlValidationException(location,
                    new List<ValidationError> { new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.SerialNumber, newSerialNumber, GUIStrings.Device) });
            }
        }

        /// <summary>
        /// The device tables are created with the new serial before the in-memory parameter is set,
        /// so a failure in table setup leaves DeviceParameters unchanged.
        /// </summary>
        private void StoreNewSerialNumber(string newSerialNumber)
        {
            using (var connection = DalFactory.GetDbConnection(mMediator.DbConnectionString))
            {
                connection.Open();
                var tableCreation = new TableCreation(connection, TableCreation.DatabaseTargets.Device);
                tableCreation.NewDeviceTableSetup(newSerialNumber);
            }
            mMediator.DeviceParameters.SerialNumber = newSerialNumber;
        }

        private void OnSerialNumberEntered(string newSerialNumber)
        {
            Common.Log.Write("User entered serial number " + newSerialNumber);
            // Validation and storage run together behind the please-wait overlay; completion
            // reinitialises the window, and the callback that ignores its argument shuts the
            // system down.
            mMediator.EventManager.GetEvent<OverlayRequestEvent>().Publish(
                new PleaseWaitVM(() =>
                {
                    ValidateSerialNumber(newSerialNumber, ConditionLocations.CSerialNumberEntered);

                    StoreNewSerialNumber(newSerialNumber);

                }, GUIStrings.Initializing + ": " + GUIStrings.Database, mMediator, 
                    () => mMediator.EventManager.GetEvent<WindowReinitializeRequestEvent>().Publish(new ReinitCustomInfo()),
                    _ => Shutdown("Serial number entry invalid or cancelled"), true));
        }

        private void OnRejoinServiceResponse(bool response)
        {
            Common.Log.Write($"User response {response}");

            // The join info has to be read from the parameters before the credentials below are
            // cleared, or the stored resume data would be lost.
            var joinInfo = response ? new JoinServiceInfo(mMediator.DeviceParameters) : null;

            // Clear credentials even if we may not use restored string
            using (var transScope = new TransactionScope())
            {
                using (var connection = DalFactory.GetDbConnection(mMediator.DbConnectionString))
                {
                    connection.Open();
                    DeviceServiceResumeJoin.ClearRestartCredentials(connection, mMediator.DeviceParameters, mMediator.DeviceLocation.Id);
                    transScope.Complete();
                }
            }

            // A null joinInfo starts a fresh join rather than resuming.
            LaunchJoinService(joinInfo);
        }

        private void LaunchNetworkSetupMenu()
        {
            // The menu's continuation starts a fresh service join once network setup is done.
            new NetworkSetupMenuVM(mMediator, () => LaunchJoinService(null));
        }

        private void LaunchJoinService(JoinServiceInfo joinInfo)
        {
            new JoinServiceOverlayVM(mMediator, mMediator.DeviceParameters.SerialNumber, joinInfo, OnInitJoinServiceCompleted, true);
        }

        private void OnInitJoinServiceCompleted(object result)
        {
            // The result must be a boxed bool; any other type throws an InvalidCastException here.
            bool success = (bool)result;
            Common.Log.Write($"Result success = {success}");
            if (!success)
            {
                mMediator.EventManager.GetEvent<OverlayRequestEvent>().Publish(new MessageOverlayVM(GUIStrings.ServiceConnectionRequired + "  " + GUIStrings.SystemShutdownWarning, mMediator,
                    () => Shutdown("Initialize join service failed")));
            }
            else
            {
                // Success reinitialises the window so startup checks run again against the new
                // service settings.
                mMediator.EventManager.GetEvent<WindowReinitializeRequestEvent>().Publish(new ReinitCustomInfo()); // Clear gui and re-set startup tasks
            }
        }

        /// <summary>
        /// Shows a shutdown warning and only publishes a silent system shutdown, carrying the
        /// reason, after the user acknowledges it.
        /// </summary>
        private void Shutdown(string reason)
        {
            mMediator.EventManager.GetEvent<OverlayRequestEvent>().Publish(new MessageOverlayVM(GUIStrings.SystemShutdownWarning, mMediator,
                () => mMediator.EventManager.GetEvent<ShutdownRequestEvent>().Publish(new
                    ShutdownRequestInfo(ShutdownTypes.SystemSilent, reason))));
        }
    }
}
