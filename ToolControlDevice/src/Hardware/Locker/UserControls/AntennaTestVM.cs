using System;
using System.Data.Common;
using System.Linq;
using System.Collections.Generic;

using Common;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlDatabase.Update;
using ToolControlDatabase;
using static ToolControlDevice.Events;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.RfidReader;
using ToolControlDevice.OverlayControls;
using ToolControlGUI;
using ToolControlOperations.EventLog.Events.Device;
using ToolControlOperations.EventLog;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;

using ThingMagic;

namespace ToolControlDevice.Hardware.Locker.UserControls
{
    /// <summary>
    /// View model for the RFID antenna test.
    /// </summary>
    public class AntennaTestVM : AbstractDiagnosticsDeviceVM
    {
        #region Private data members
        // The HAL made available to us
        private readonly ILockerHAL mHal;
        // Called when the test is finished
        private readonly Action<object> mCallback;

        // list of tag found by the antennas that are not in our database, later, the user will select one of these as the diagnostics tag
        private readonly List<string> mDiagnosticTagCandidates = new List<string>();

        // The result of the test
        private bool mTestFailed = false;
        #endregion // Private data members

        #region Public methods
        /// <summary>
        /// Constructor
        /// </summary>
        public AntennaTestVM(IDeviceInfo info, ILockerHAL hal, Action<object> callback) : base(EnumStrings.LogActions_RfidAntennaTest, info)
        {
            mHal = hal;
            mCallback = callback;
            
            // The start button and the clear-tag button are the only two menu entries; each is
            // gated by its own condition location.
            mMenuOptionsCollection.Add(new MainMenuItem("▶", () => StartTest(), ConditionLocations.LockerAntennaTest_Start));
            mMenuOptionsCollection.Add(new MainMenuItem("💳X", () => ClearRfidDiagnosticsTagPromptUser(), ConditionLocations.LockerAntennaTest_ClearDiagTag));
        }

        private void ClearRfidDiagnosticsTagPromptUser()
        {
            // Clearing is destructive to the stored parameter, so it waits for a yes/no answer
            // before doing anything.
            Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(new DialogOverlayVM($"{GUIStrings.Clear}: {GUIStrings.Diagnostics} {GUIStrings.Tag}?", Info, OnClearRfidDiagnosticsTagPromptUser));
        }

        private void OnClearRfidDiagnosticsTagPromptUser(bool response)
        {
            Log.Write($"User response: {response}");
            if(response)
            {
                ClearStatusMessages();
                // Passing null removes the diagnostics tag both in the database and in the cached
                // device parameters, and logs the change only if a tag was set.
                DiagnosticTagSelectMenuVM.SelectTag(null, mInfo);
                AddStatusMessage($"{GUIStrings.Diagnostics} {GUIStrings.Tag}: {GUIStrings.Cleared}");
            }
        }

        /// <summary>
        /// This method performs what would normally be called in the constructor.
        /// This method is necessary (instead of assuming it will be called 
        /// by the overlay manager) so that the object can be created and set 
        /// to another object's DataContext.
        /// </summary>
        public override void Activate()
        {
            // Switching to diagnostics mode on activation must be paired with the switch back to
            // normal in OnFinished.
            mInfo.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Diagnostics);
        }

        #endregion // Public methods

        #region Protected methods
        /// <summary>
        /// Called when the overlay is being removed from display.
        /// </summary>
        protected override void OnFinished()
        {
            mInfo.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Normal);
            base.OnFinished();
            // The callback runs after base.OnFinished so the caller regains control only once this
            // overlay is torn down.
            mCallback?.Invoke(null); // go back to lock diag page
        }
        #endregion // Protected methods

        #region Private methods
        /// <summary>
        /// Each run starts from a clean result, clean messages and an empty candidate list, so
        /// nothing carries over from a previous run.
        /// </summary>
        private void StartTest()
        {
            mTestFailed = false;
            ClearStatusMessages();
            mDiagnosticTagCandidates.Clear();
            ProcessActive = true;
            // The test is a chain of callbacks: open relay, scan all antennas, close relay,
            // optionally pick a tag, then finish.
            OpenPowerRelay();
        }

        /// <summary>
        /// Turn off the power relay so that there's no power to the temp sensors or RFID readers
        /// so the test mode can take over and report that to the cabinet.
        /// </summary>
        private void OpenPowerRelay()
        {
            AddStatusMessage($"{GUIStrings.PowerStripRelay}: {GUIStrings.Open}");
            if (mHal.SystemPowerControllerInterface == null)
            {
                AddStatusMessage($"{GUIStrings.Warning} - {GUIStrings.PowerInterface}: {GUIStrings.NotAvailable}");
                // A missing power interface is treated as success so the antenna scan still runs,
                // with only a warning shown.
                OnOpenPowerRelayResponse(CommandResults.Success); // so we can continue anyway
            }
            else mHal.SystemPowerControllerInterface.SendCommandToDevice(new SetRelayStateCommand(false, OnOpenPowerRelayResponse));
        }

        private void OnOpenPowerRelayResponse(CommandResults result)
        {
            if (result != CommandResults.Success)
                AddStatusMessage($"{GUIStrings.Warning} - {GUIStrings.PowerInterface}: {GUIStrings.Failed}");

            // After giving time for the power relay to open, cycle through the configuration settings
            // in the tag reader to test all antenna connections.
            ScanTagsAndAnalyzeWrapped();
        }


        private void ScanTagsAndAnalyzeWrapped()
        {
            // The scan blocks on the reader for each port, so it runs on a background task rather
            // than the UI thread.
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.LockerAntennaTest_ScanAll, mInfo, ScanTagsAndAnalyze);
        }


        private void ScanTagsAndAnalyze()
        {
            try
            {
                // Without a reader the test fails, but the finally block still closes the relay
                // and the chain still reaches FinishTest.
                if (mHal.TagReaderInterface == null)
                {
                    mTestFailed = true;
                    AddStatusMessage($"{GUIStrings.Warning} - {GUIStrings.RfidReader}: {GUIStrings.NotAvailable}");
                }
                else
                {
                    // Save the original configuration settings
                    RfidConfigSettings configSettings = null;
                    try
                    {
                        // The same settings object is modified per antenna and later restored to
                        // AutoTargetAll, so restoration resets only the antenna target.
                        configSettings = mHal.TagReaderInterface.CurrentSettings;

                        // Go through each antenna configuration
                        foreach (RfidAntennaTargetSettings atSetting in Enum.GetValues(typeof(RfidAntennaTargetSettings))
                            .Cast<RfidAntennaTargetSettings>().Where(at => at != RfidAntennaTargetSettings.AutoTargetAll))
                        {
                            // Every antenna target except AutoTargetAll is scanned in turn, so
                            // each port is checked on its own.
                            ConfigureReaderAndScanForTargetAntenna(atSetting, configSettings);
                        }
                    }
                    catch (ReaderException)
                    {
                        // Handle reader exception at higher level to restart interface
                        mTestFailed = true;
                        // Rethrown so the outer handler can start the reader repair; the restore
                        // step below is skipped in that case.
                        throw;
                    }
                    catch (Exception e)
                    {
                        // Try something to restore the reader config settings to normal, though might not work
                        // in the face of prior exception
                        Log.Write(e);
                        // Other errors fail the test but fall through so the reader configuration
                        // is still restored.
                        mTestFailed = true;
                        AddStatusMessage($"{GUIStrings.Error}: {e.Message}");
                    }

                    // Restore runs after any non-reader failure; if configSettings was never read
                    // it is null and this throws into the catch below.
                    try
                    {
                        // Restore the settings for normal operation
                        RestoreReaderAntennaTargetSetting(configSettings);
                    }
                    catch (ReaderException)
                    {
                        // Handle reader exception at higher level to restart interface
                        mTestFailed = true;
                        throw;
                    }
                    catch (Exception e)
                    {
                        Log.Write(e);
                        AddStatusMessage($"{GUIStrings.Error} @ {GUIStrings.Restore}");
                    } 
                }
            }
            catch (ReaderException e)
            {
                Log.Write(e);
                // A 0x508 error means the reader must be moving in the middle of the reconfigure and scan
                AddStatusMessage($"{GUIStrings.RfidReader} {GUIStrings.Error}.");

                // The repair object is created for its side effects and reports back through
                // OnTagInterfaceRepairResult.
                new TagInterfaceRepair(mInfo, mHal, OnTagInterfaceRepairResult);
            }
            finally
            {
                // The relay is always closed, whether the scan succeeded, failed or threw a reader
                // error.
                ClosePowerRelay();
            }
        }

        private void OnTagInterfaceRepairResult(bool repairSucceeded)
        {
            AddStatusMessage($"{GUIStrings.RfidReader} {GUIStrings.Restart}: " +
                $"{(repairSucceeded ? GUIStrings.Success : GUIStrings.Failed)}");
        }

        private void ConfigureReaderAndScanForTargetAntenna(RfidAntennaTargetSettings antennaTarget, RfidConfigSettings settings)
        {
            settings.AntennaTargetSetting = antennaTarget;
            mHal.TagReaderInterface.SetConfiguration(settings);

            // "So please make sure there should not be any delay between Reader_Param_AntennaPortOpen and ReadTag"
            // "An antenna change can cause up to 8 milliseconds of dead time, 
            //  during which commands issued to the module will be delayed, 
            //  and tag operation responses will not be generated."

            // Scan for the defined Diagnostics RFID tag for the indicated antenna
            Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(new ProgressBarOverlayVM($"{GUIStrings.Scanning}: {GUIStrings.Port} {(int)antennaTarget}", null, Info, settings.DefaultScanTimeMsecs, false));
            // The progress overlay and the read use the same DefaultScanTimeMsecs so the bar ends
            // as the scan ends.
            RfidReadSet readSet  = mHal.TagReaderInterface.ReadTags(settings.DefaultScanTimeMsecs);

            AddStatusMessage($"{GUIStrings.RfidReader} {GUIStrings.Port} {(int)antennaTarget} {GUIStrings.TagCount}: {readSet.ReadTagInfoList.Count}");

            // If no tags found, we have to fail immediately
            if(readSet.ReadTagInfoList.Count == 0)
                mTestFailed = true;

            // Check if the diagnostics tag is defined in the device params object
            if (mInfo.DeviceParameters.RfidDiagnosticTag == null)
            {
                // test fail
                mTestFailed = true;
                // With no tag defined every port fails, but unknown tags are still collected so
                // the user can pick one afterwards.
                AddStatusMessage($"{GUIStrings.Diagnostics} {GUIStrings.Tag}: {GUIStrings.NotDefined}");

                // Only tags not found in the tag database are candidates, so known tool tags
                // cannot be chosen as the diagnostics tag.
                using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    dbConnection.Open();
                    TagDb storedTags = new TagDb(dbConnection);
                    // Check each tag found
                    foreach (RfidTagReadInfo tagReadInfo in readSet.ReadTagInfoList)
                    {
                        // Look for the tag in the database
                        if (storedTags.GetByTag(tagReadInfo.EpcTag) == null && !mDiagnosticTagCandidates.Contains(tagReadInfo.EpcTag))
                        {
                            // Add to diagnostics tag candidates list if not already present
                            mDiagnosticTagCandidates.Add(tagReadInfo.EpcTag);
                        }
                    }
                }
            }
            else
            {
                // See if any of the tags found is the diagnostics tag
                if (readSet.ReadTagInfoList.Any(t => t.EpcTag == mInfo.DeviceParameters.RfidDiagnosticTag))
                    AddStatusMessage($"{GUIStrings.Diagnostics} {GUIStrings.Tag}: {GUIStrings.Success}");
                else
                {
                    // A port passes only if at least one tag was read and the defined diagnostics
                    // tag is among them.
                    mTestFailed = true;
                    AddStatusMessage($"{GUIStrings.Diagnostics} {GUIStrings.Tag}: {GUIStrings.NoTag}");
                }
            }
        }

        private void RestoreReaderAntennaTargetSetting(RfidConfigSettings settings)
        {
            AddStatusMessage($"{GUIStrings.Restore}: {GUIStrings.RfidReader} {GUIStrings.Options}");
            settings.AntennaTargetSetting = RfidAntennaTargetSettings.AutoTargetAll;
            mHal.TagReaderInterface.SetConfiguration(settings);
        }

        /// <summary>
        /// Turn the power relay back on so that the temp sensors and RFID readers
        /// are powered again for normal operation.
        /// </summary>
        private void ClosePowerRelay()
        {
            AddStatusMessage($"{GUIStrings.PowerStripRelay}: {GUIStrings.Close}");
            if (mHal.SystemPowerControllerInterface == null)
            {
                AddStatusMessage($"{GUIStrings.Warning} - {GUIStrings.PowerInterface}: {GUIStrings.NotAvailable}");
                OnClosePowerRelayResponse(CommandResults.Success); // so we can continue anyway
            }
            else mHal.SystemPowerControllerInterface.SendCommandToDevice(new SetRelayStateCommand(true, OnClosePowerRelayResponse));
        }

        private void OnClosePowerRelayResponse(CommandResults result)
        {
            if (result != CommandResults.Success)
                AddStatusMessage($"{GUIStrings.Warning} - {GUIStrings.PowerInterface}: {GUIStrings.Failed}");

            // check if a diagnostic tag is defined
            CheckForDefineDiagnosticsTag();
        }

        private void CheckForDefineDiagnosticsTag()
        {
            // The selection menu is shown only when no tag is defined and at least one unknown tag
            // was seen; the menu calls FinishTest when it closes.
            if (mInfo.DeviceParameters.RfidDiagnosticTag == null && mDiagnosticTagCandidates.Count > 0)
            {
                // prompt the user to select one of the candidates as the diag tag
                DiagnosticTagSelectMenuVM menuVM = new DiagnosticTagSelectMenuVM(mDiagnosticTagCandidates, mInfo, FinishTest);
            }
            else
            {
                FinishTest();
            }
        }

        private void FinishTest()
        {
            // Record the test result
            Successful = !mTestFailed;
            // The pass or fail result is stored in the event log before the final status message
            // is shown.
            mInfo.SaveEventLogToDatabase(DiagnosticsLogBuilder.AntennaDiagnostics(mInfo.EventInfo, Successful ? GUIStrings.Success : GUIStrings.Failed));

            AddStatusMessage($"{GUIStrings.Finished}: {(Successful ? GUIStrings.Success : GUIStrings.Failed)}");
            ProcessActive = false;
        }
        #endregion Private methods
    }

    /// <summary>
    /// Menu listing candidate tags; it publishes itself as an overlay on construction and calls
    /// back when closed.
    /// </summary>
    public class DiagnosticTagSelectMenuVM : AbstractMenuVM
    {
        private readonly Action mCallback;
        
        public DiagnosticTagSelectMenuVM(List<String> tagCandidates, IDeviceInfo info, Action callback) : base (info, $"{GUIStrings.Select}: {GUIStrings.Diagnostics} {GUIStrings.Tag}")
        {
            mCallback = callback;
            foreach (string tag in tagCandidates)
            {
                // Each button captures its own tag through the foreach variable.
                mMenuOptionsCollection.Add(new MainMenuItem(tag, () => SelectTagExecute(tag), ConditionLocations.LockerDiagnostics_TagButton));
            }
            Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(this);
        }

        protected override void OnFinished()
        {
            base.OnFinished();
            mCallback?.Invoke();
        }

        public static void SelectTag(string newTag, IDeviceInfo deviceInfo)
        {
            string oldTag = deviceInfo.DeviceParameters.RfidDiagnosticTag;
            // Writing only on a real change avoids needless database writes and event log entries.
            if (oldTag != newTag)
            {
                Log.Write("Changing RFID Diagnostic tag from " + oldTag + " to " + newTag);
                using (DbConnection dbConnection = DalFactory.GetDbConnection(deviceInfo.DbConnectionString))
                {
                    dbConnection.Open();
                    // The database write happens before the cached value is updated, so a failed
                    // write leaves the cache unchanged.
                    new DeviceParametersDb(dbConnection).UpdateSingleParameter(ParameterNamesDevice.RfidDiagnosticTag, newTag);
                }
                deviceInfo.DeviceParameters.RfidDiagnosticTag = newTag;

                // save the change in the event log.
                deviceInfo.SaveEventLogToDatabase(ToolControlOperations.EventLog.DbChange.ParameterLogBuilder.RFIDDiagnosticTagChanged(deviceInfo.EventInfo, oldTag, newTag));
            }
        }

        private void SelectTagExecute(string tag)
        {
            Log.Write("User input: " + tag);
            SelectTag(tag, (IDeviceInfo)Info);
            OnFinished();
        }
    }
} // end namespace
