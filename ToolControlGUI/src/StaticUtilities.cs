using System;
using System.Windows;
using System.Speech.Synthesis;
using System.ComponentModel;
using System.Collections.Generic;
using System.Speech.AudioFormat;
using System.Linq;
using Common;
using System.IO;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using System.Windows.Threading;
using ToolControlGUI.Shared;
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Events;
using System.Security.Policy;



namespace ToolControlGUI
{
    #region Type Extensions
    public static class GuiTypesExtensions
    {
        public static bool HasDeviceDb(this GuiTypes type)
        {
            switch (type)
            {
                case GuiTypes.AdminClient:
                    return false;
                case GuiTypes.Device:
                case GuiTypes.ToolKiosk:
                case GuiTypes.Portal:
                case GuiTypes.ToolCrib:
                    return true;
                default:
                    // Every switch here throws for values it does not list, so any new GuiTypes
                    // member must be added to each of these methods.
                    throw new NotImplementedException(type.ToString());
            }
        }

        public static GuiTypes GetGuiTypeFromDeviceHardwareType(this DeviceHardwareTypes hardwareType)
        {
            switch (hardwareType)
            {
                // Unknown and AdminClient hardware fall back to the Device GUI, not to
                // AdminClient.
                case DeviceHardwareTypes.Unrecognized:
                case DeviceHardwareTypes.AdminClient:
                case DeviceHardwareTypes.TC_V4_i5:
                case DeviceHardwareTypes.TC_V3_i3:
                case DeviceHardwareTypes.TC_V4_i3:
                case DeviceHardwareTypes.TC_V3_ATOM:
                    return GuiTypes.Device;
                case DeviceHardwareTypes.PenAndPaper:
                    return GuiTypes.ToolCrib;
                case DeviceHardwareTypes.SM_V2:
                case DeviceHardwareTypes.SM_V3:
                    return GuiTypes.ToolKiosk;
                case DeviceHardwareTypes.Portal:
                case DeviceHardwareTypes.Portal_700CEv2:
                    return GuiTypes.Portal;
                default:
                    throw new NotImplementedException(hardwareType.ToString());
            }
        }

        public static WcfLocation GetDummyDeviceLocationForGuiType(this GuiTypes guiType)
        {
            switch (guiType)
            {
                case GuiTypes.Device:
                    return new WcfLocation(LocationTypes.OpticalToolBox);
                case GuiTypes.ToolKiosk:
                    return new WcfLocation(LocationTypes.ToolKiosk);
                case GuiTypes.Portal:
                    return new WcfLocation(LocationTypes.Portal);
                case GuiTypes.ToolCrib:
                    return new WcfLocation(LocationTypes.ToolCrib);
                case GuiTypes.AdminClient:
                    throw new NotSupportedException();
                default:
                    throw new NotImplementedException(guiType.ToString());
            }
        }

        public static GuiTypes GetGuiTypeFromLocationType(this LocationTypes locationType)
        {
            switch (locationType)
            {
                case LocationTypes.ToolKiosk:
                    return GuiTypes.ToolKiosk;
                case LocationTypes.OpticalToolBox:
                case LocationTypes.RfidCabinet:
                    return GuiTypes.Device;
                case LocationTypes.ToolCrib:
                    return GuiTypes.ToolCrib;
                case LocationTypes.Portal:
                    return GuiTypes.Portal;
                case LocationTypes.WorkLocation:
                case LocationTypes.OrgLocation:
                case LocationTypes.ToolCribSub:
                    // These location kinds never host a GUI, so they are rejected separately from
                    // values that are simply unhandled.
                    throw new NotSupportedException(locationType.ToString());
                default:
                    throw new NotImplementedException(locationType.ToString());
            }
        }

        public static bool IsInDevicesTable(this GuiTypes guiType)
        {
            switch (guiType)
            {
                case GuiTypes.AdminClient:
                    return false;
                case GuiTypes.Device:
                case GuiTypes.Portal:
                case GuiTypes.ToolKiosk:
                case GuiTypes.ToolCrib:
                    return true;
                default:
                    throw new NotImplementedException(guiType.ToString());
            }
        }

        public static bool DoesGuiTypeSoftwareControlOS(this GuiTypes guiType)
        {
            switch (guiType)
            {
                case GuiTypes.AdminClient:
                case GuiTypes.ToolCrib:
                    return false;
                case GuiTypes.Device:
                case GuiTypes.ToolKiosk:
                case GuiTypes.Portal:
                    return true;
                default:
                    throw new NotImplementedException(guiType.ToString());
            }
        }

        public static FileTypes GetUpdateFileType(this GuiTypes guiType, bool isAdminClientLocalUser = false)
        {
            switch (guiType)
            {
                case GuiTypes.AdminClient:
                    // Only AdminClient distinguishes a local-user update package. The flag is
                    // ignored for all other types.
                    return isAdminClientLocalUser ? FileTypes.UpdateAdminClientLocalUser : FileTypes.UpdateAdminClient;
                case GuiTypes.Device:
                    return FileTypes.UpdateDevice;
                case GuiTypes.ToolCrib:
                    return FileTypes.UpdateToolCrib;
                case GuiTypes.ToolKiosk:
                    return FileTypes.UpdateKiosk;
                case GuiTypes.Portal:
                    return FileTypes.UpdatePortal;
                default:
                    throw new NotImplementedException(guiType.ToString());
            }
        }

        //
        // Returns true if and only if the Device has an eGalax enabled Touch Screen
        //
        public static bool Has_eGalaxTouchscreen(this GuiTypes guiType)
        {
            switch (guiType)
            {
                case GuiTypes.AdminClient:
                case GuiTypes.ToolCrib:
                case GuiTypes.ToolKiosk:
                case GuiTypes.Portal:
                    return false;
                case GuiTypes.Device:
                    return true;
                default:
                    throw new NotImplementedException(guiType.ToString());
            }
        }

        //
        // Returns true is the config file supports printer finger print updates through the special unattended installer
        //
        public static bool SupportsPrinterConfig(this GuiTypes guiType)
        {
            switch (guiType)
            {
                case GuiTypes.AdminClient:
                case GuiTypes.ToolCrib:
                case GuiTypes.ToolKiosk:
                case GuiTypes.Portal:
                    return true;
                case GuiTypes.Device:
                    return false;
                default:
                    throw new NotImplementedException(guiType.ToString());
            }
        }

        public static bool SupportsHotLinks(this GuiTypes guiType)
        {
            switch(guiType)
            {
                case GuiTypes.AdminClient:
                case GuiTypes.ToolCrib:
                    return true;
                case GuiTypes.Device:
                case GuiTypes.ToolKiosk:
                case GuiTypes.Portal:
                    return false;
                default:
                    throw new NotImplementedException(guiType.ToString());
            }
        }

        public static bool SupportsHotLinkTabNavigation(this GuiTypes guiType)
        {
            switch (guiType)
            {
                case GuiTypes.AdminClient:
                    return true;
                case GuiTypes.Device:
                case GuiTypes.ToolKiosk:
                case GuiTypes.ToolCrib:
                case GuiTypes.Portal:
                    return false;
                default:
                    throw new NotImplementedException(guiType.ToString());
            }
        }

        public static bool SupportsSubscriptionEdit(this GuiTypes guiType)
        {
            switch (guiType)
            {
                case GuiTypes.AdminClient:
                    return true;
                case GuiTypes.Device:
                case GuiTypes.ToolKiosk:
                case GuiTypes.ToolCrib:
                case GuiTypes.Portal:
                    return false;
                default:
                    throw new NotImplementedException(guiType.ToString());
            }
        }

        public static bool NeverShowDualUserVerify(this GuiTypes guiType)
        {
            switch (guiType)
            {
                case GuiTypes.ToolCrib:
                case GuiTypes.Portal:
                    return true;
                case GuiTypes.Device:
                case GuiTypes.ToolKiosk:
                case GuiTypes.AdminClient:
                    return false;
                default:
                    throw new NotImplementedException(guiType.ToString());
            }
        }

        public static bool SupportsAutoAdminLoginPrompt(this GuiTypes guiType)
        {
            switch (guiType)
            {
                case GuiTypes.Device:
                case GuiTypes.ToolCrib:
                case GuiTypes.Portal:
                    return true;
                case GuiTypes.ToolKiosk:
                case GuiTypes.AdminClient:
                    return false;
                default:
                    throw new NotImplementedException(guiType.ToString());
            }
        }

        public static bool SupportsEmployeeSpreadsheetImport(this GuiTypes guiType)
        {
            switch (guiType)
            {
                case GuiTypes.AdminClient:
                    return true;
                case GuiTypes.Device:
                case GuiTypes.ToolKiosk:
                case GuiTypes.ToolCrib:
                case GuiTypes.Portal:
                    return false;
                default:
                    throw new NotImplementedException(guiType.ToString());
            }
        }

        public static bool IsDevice(this GuiTypes type)
        {
            switch (type)
            {
                case GuiTypes.AdminClient:
                    return false;
                case GuiTypes.Device:
                case GuiTypes.ToolKiosk:
                case GuiTypes.ToolCrib:
                case GuiTypes.Portal:
                    return true;
                default:
                    throw new NotImplementedException(type.ToString());
            }
        }

        public static bool AlwaysBypassWorkLocationSelection(this GuiTypes type)
        {
            switch (type)
            {
                case GuiTypes.AdminClient:
                case GuiTypes.Device:
                case GuiTypes.ToolCrib:
                case GuiTypes.Portal:
                    return false;
                case GuiTypes.ToolKiosk:
                    return true;
                default:
                    throw new NotImplementedException(type.ToString());
            }
        }

        public static bool UseToolSelectDesktopMode(this GuiTypes type)
        {
            switch (type)
            {
                case GuiTypes.AdminClient:
                case GuiTypes.ToolCrib:
                    return true;
                case GuiTypes.Device:
                case GuiTypes.ToolKiosk:
                case GuiTypes.Portal:
                    return false;
                default:
                    throw new NotImplementedException(type.ToString());
            }
        }

        public static bool DisplayIsPortraitMode(this GuiTypes type)
        {
            switch (type)
            {
                case GuiTypes.AdminClient:
                case GuiTypes.Device:
                case GuiTypes.ToolCrib:
                case GuiTypes.ToolKiosk:
                    return false;
                case GuiTypes.Portal:
                    return true;
                default:
                    throw new NotImplementedException(type.ToString());
            }
        }

        public static bool DisplayIsLarge(this GuiTypes type)
        {
            switch (type)
            {
                case GuiTypes.AdminClient:
                case GuiTypes.ToolCrib:
                case GuiTypes.ToolKiosk:
                case GuiTypes.Portal:
                    return true;
                case GuiTypes.Device:
                    return false;
                default:
                    throw new NotImplementedException(type.ToString());
            }
        }

        public static CustomizationTypes GetDashBoardCustomizationType(this GuiTypes type)
        {
            switch (type)
            {
                case GuiTypes.AdminClient:
                    return CustomizationTypes.AdminDashboard;
                case GuiTypes.ToolCrib:
                    return CustomizationTypes.ToolCribDashboard;
                case GuiTypes.Portal:
                    return CustomizationTypes.PortalDashboard;
                case GuiTypes.Device:
                case GuiTypes.ToolKiosk:
                    // Device and ToolKiosk have no dashboard customization, so callers must check
                    // the type before calling this.
                    throw new NotSupportedException(type.ToString());
                default:
                    throw new NotImplementedException(type.ToString());
            }
        }

        public static bool SupportsInternalNetworkConfigMenuOption(this GuiTypes type)
        {
            switch (type)
            {
                case GuiTypes.Device:
                    return true;
                case GuiTypes.AdminClient:
                case GuiTypes.ToolCrib:
                case GuiTypes.ToolKiosk:
                case GuiTypes.Portal:
                    return false;
                default:
                    throw new NotImplementedException(type.ToString());
            }
        }

        /// <summary>
        /// Rows and columns of a page of the generic button selector: the 3 x 2 grid that the item
        /// selector (MultiItemSelectControl) also starts from.
        /// </summary>
        public static (int numRows, int numCols) GetGenericSelectorButtonsNumRowsAndColumns(this GuiTypes type) => (3, 2);

        public static bool SupportsWirelessNetworkMenuOption(this GuiTypes type)
        {
            switch (type)
            {
                case GuiTypes.AdminClient:
                case GuiTypes.Device:
                    return true;
                case GuiTypes.ToolKiosk:
                case GuiTypes.ToolCrib:
                case GuiTypes.Portal:
                    return false;
                default:
                    throw new NotImplementedException(type.ToString());
            }
        }





    }
    #endregion

    #region ExceptionHelper



    //
    // Provides the standard ToolControl handling of GUI exceptions by catching relevant exceptions,
    // logging them and (optionally) displaying an error screen.
    //
    public static class ExceptionHelper
    {
        //
        // Executes action and uses the common ToolControl GUI display to inform the user when there is an error.
        // If exceptionCallback!=null, the given method will be invoked after the error dialog box is dismissed by the user.
        //
        public static void ExceptionDisplayHandler(
            ConditionLocations location, IDisplayManagerInfo info, Action action, Action exceptionCallback = null)
        {
            ExceptionDisplayHandler(location, info, () =>
            {
                action();
                return (object)null;
            }, exceptionCallback);
        }

        public static T ExceptionDisplayHandler<T>(
            ConditionLocations location, IDisplayManagerInfo info, Func<T> func, Action exceptionCallback = null)
        {
            T result = default(T);
            // The check rejects T types whose default is not null, such as int. An error returns
            // default(T), and this check ensures that value is null, so callers can tell failure
            // apart from a real result.
            if (result != null)
            {
                throw new InvalidOperationException("ExceptionDisplayHandler<T> requires T to be a nullable type.");
            }
            try
            {
                result = func();
            }
            catch (ToolControlValidationException te)
            {
                // Validation errors log only the message, because they are expected user input
                // problems rather than faults that need a stack trace.
                Common.Log.Write(te.Message);
                new ErrorMessageOverlayVM(te, info, exceptionCallback).Launch();
            }
            catch (ToolControlException te)
            {
                Common.Log.Write(te);
                new ErrorMessageOverlayVM(te, info, exceptionCallback).Launch();
            }
            catch (Exception e)
            {
                var info2 = new ConditionInfo(ConditionCodes.UnhandledException, location, e.Message);
                Common.Log.Write(Common.Log.Type.Error, string.Format("{0}: {1}", info2.DevInfo(), e));
                new ErrorMessageOverlayVM(info2, info, exceptionCallback).Launch();
            }
            return result;
        }

        //This is called when we are unable to create an ErrorMessageOverlayVM object as this is in the ErrorMessageOverlayVM constructor.
        //This method will most likely be called early in application start up when the GUI is not fully initialized
        public static void ExceptionDisplayHandlerMessageBox(ConditionLocations location, Action action)
        {
            try
            {
                action();
            }
            catch (ToolControlException te)
            {
                Common.Log.Write(te);
                MessageBox.Show(DisplayStringForToolControlException(te));
            }
            catch (Exception e)
            {
                var info = new ConditionInfo(ConditionCodes.UnhandledException, location, e.Message);
                Common.Log.Write(Common.Log.Type.Error, string.Format("{0}: {1}", info.DevInfo(), e));
                MessageBox.Show(DisplayStringForConditionInfo(info));
            }
        }

        public static string DisplayStringForToolControlException(ToolControlException te)
        {
            return te.Message + " (Ver:9.8.4.1116)";
        }
        public static string DisplayStringForConditionInfo(ConditionInfo info)
        {
            return info.DevInfo() + " (Ver:9.8.4.1116)";
        }

        //
        // Similar to ExceptionDisplayHandler except calls a method to handle the error
        // rather than displays on GUI directly.
        //
        public static void ExceptionHandlerErrorCallback(
            ConditionLocations location, Action<ConditionInfo> errorCallback, Action action)
        {
            try
            {
                action();
            }
            catch (ToolControlException te)
            {
                Common.Log.Write(te);
                // With a null errorCallback, the error is only logged and then swallowed.
                if (errorCallback != null)
                {
                    errorCallback(te.Condition);
                }
            }
            catch (Exception e)
            {
                var info = new ConditionInfo(ConditionCodes.UnhandledException, location, e.Message);
                Common.Log.Write(Common.Log.Type.Error, string.Format("{0}: {1}", info.DevInfo(), e));
                if (errorCallback != null)
                {
                    errorCallback(info);
                }
            }
        }

        //
        // Wrap any exception thrown from the provided code in a ToolControlException and rethrow.  The
        // location is stored in the ConditionInfo object contained within the exception.
        //
        public static void ConvertToToolControlWrapper(ConditionLocations location, Action action)
        {
            try
            {
                action();
            }
            catch (ToolControlException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ToolControlException(
                    new ConditionInfo(ConditionCodes.UnhandledException, location, e.Message));
            }
        }
    }
    #endregion

    #region ThreadHelper
    //
    // This class is designed to allow transparent maintentance of cross-thread operations.  It
    // is specifically geared to WPF event usage which are event handlers that are asynchronously
    // launched by those systems.
    //
    public static class ThreadHelper
    {
        //
        // Indicates whether the calling thread is the GUI/UI thread
        //
        public static bool IsOnUIThread()
        {
            return BaseThreadHelper.IsOnUIThread();
        }

        //
        // Intended to be used with event handlers:  The action is executed asynchronously on
        // the UI thread.  Any exceptions are logged and discarded.  The thread that called this
        // routine continues running while the action executes concurrently.
        //
        public static void LaunchOnUIThreadWithExceptionLoggingAsync(Action action)
        {
            BaseThreadHelper.LaunchOnUIThreadWithExceptionLoggingAsync(action);
        }

        //
        // Same as LaunchOnUIThreadWithExceptionLoggingAsync except that any exceptions are allowed
        // to be thrown (and thus probably end up at the WPF framework.)
        //
        public static void LaunchOnUIThreadNoExceptionHandlingAsync(Action action)
        {
            BaseThreadHelper.LaunchOnUIThreadNoExceptionHandlingAsync(action);
        }

        //
        // Intended to be used with event handlers:  The action is executed synchronously on
        // the UI thread.  Exceptions are handled by using the GUI ExceptionHandler.
        // A thread that is not the UI thread will block until the UI thread completes the action.
        // This allows GUI operations such as messageboxes towork properly from a thread other than the UI.
        //
        public static void LaunchOnUIThreadWithDisplayHandler(ConditionLocations location, IDisplayManagerInfo info, Action action)
        {
            // Without a WPF Application, as in tests or early startup, the action runs on the
            // calling thread.
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke((Action) (() => ExceptionHelper.ExceptionDisplayHandler(location, info, action)));
            }
            else
            {
                ExceptionHelper.ExceptionDisplayHandler(location, info, action);
            }       
        }

        public static void LaunchOnUIThreadWithDisplayHandlerAsync(ConditionLocations location, IDisplayManagerInfo info, Action action)
        {
            if (Application.Current != null)
            {
                // Background priority lets pending input and rendering on the dispatcher run
                // before the action.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() => ExceptionHelper.ExceptionDisplayHandler(location, info, action)));
            }
            else
            {
                ExceptionHelper.ExceptionDisplayHandler(location, info, action);
            }
        }

        public static T LaunchOnUIThreadWithExceptionsOnCallingThread<T>(Func<T> action)
        {
            return BaseThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(action);
        }

        //
        // Same as the above but with a void return.
        //
        public static void LaunchOnUIThreadWithExceptionsOnCallingThread(Action action)
        {
            BaseThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(action);
        }

        public static void BackgroundTaskWithDisplayHandler(
            ConditionLocations location, IDisplayManagerInfo info, Action action, Action exceptionCallback = null)
        {
            // Errors are displayed from a pool thread, so the overlay code must be able to handle
            // being launched off the UI thread.
            System.Threading.Tasks.Task.Run(() =>
                ExceptionHelper.ExceptionDisplayHandler(location, info, action, exceptionCallback));
        }

        public static void BackgroundTaskWithErrorCallback(
            ConditionLocations location, Action<ConditionInfo> errorCallback, Action action)
        {
            System.Threading.Tasks.Task.Run(() =>
                ExceptionHelper.ExceptionHandlerErrorCallback(location, errorCallback, action));
        }

        public static void BackgroundTaskWithExceptionLoggingAsync(Action action)
        {
            BaseThreadHelper.BackgroundTaskWithExceptionLoggingAsync(action);
        }

        public static bool MoveCurrentToOnUIThread(this ICollectionView view, object item)
        {
            return ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => view.MoveCurrentTo(item));
        }

        public static bool MoveCurrentToFirstOnUIThread(this ICollectionView view)
        {
            return ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => view.MoveCurrentToFirst());
        }

        public static bool MoveCurrentToPreviousOnUIThread(this ICollectionView view)
        {
            return ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => view.MoveCurrentToPrevious());
        }

        public static bool MoveCurrentToNextOnUIThread(this ICollectionView view)
        {
            return ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => view.MoveCurrentToNext());
        }

        public static bool MoveCurrentToLastOnUIThread(this ICollectionView view)
        {
            return ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => view.MoveCurrentToLast());
        }

        /// <summary>
        /// Refreshes the view on the UI thread (see BaseThreadHelper.RefreshOnUIThread).
        /// </summary>
        public static void RefreshOnUIThread(ICollectionView view, bool isAsync = true, Action callback = null)
        {
            BaseThreadHelper.RefreshOnUIThread(view, isAsync, callback);
        }

        public static void RefreshCommandCanExecute()
        {
            // Requery is raised on the dispatcher so that CanExecute is re-evaluated on the UI
            // thread. Nothing happens when there is no Application.
            Application.Current?.Dispatcher.BeginInvoke((Action)(() => CommandManager.InvalidateRequerySuggested()));
        }

        //This is needed, as Application.Current.Shutdown is a private method
        public static void ShutdownApplication(bool isAsync) 
        {
            // This throws when Application.Current is null, because the method group is taken
            // before the dispatch.
            BaseThreadHelper.LaunchOnUIThread(isAsync, Application.Current.Shutdown);

        }

        //To show garbled text using the gui font, can not be done in CultureManager as it results
        // in cyclical loops.  If done in SetResourceDictionary, for instance, the method will will
        // be recalled for SetGuiFont when the dictionary is partially read.  If done here when all
        // elements are fully loaded, then this works correctly.
        public static void SetGuiCulture(Languages language, bool isAsync = false)
        {
            BaseThreadHelper.LaunchOnUIThread(isAsync, () => CultureManager.SetGuiCulture(language));
        }
    }
    #endregion 

    #region SoundManager
    //
    // Information that can be passed on an EventAggregator object for the CompositPrism event system.
    //
    public class SoundInfo
    {
        public enum PlayOptions { Once, Nag, ForceNag, OnlyIfNag };

        public SoundFiles SoundFile { get; }
        public string TextToSpeak { get; }
        public PlayOptions PlayOption { get; }
        public bool IsLanguageChangeSentinel { get; }
        public Languages NewLanguage { get; }

        public SoundInfo(SoundFiles soundFile, string customText = null, PlayOptions playOption = PlayOptions.Once)
        {
            SoundFile = soundFile;
            TextToSpeak = customText;
            PlayOption = playOption;
            IsLanguageChangeSentinel = false;
        }

        /// <summary>
        /// A sentinel carries only a language. SoundFile stays at its default and PlayOption stays
        /// Once, so it is always queued and never added to the nag list.
        /// </summary>
        public SoundInfo(Languages newLanguage) // sentinel constructor for CultureChangedEvent
        {
            NewLanguage = newLanguage;
            IsLanguageChangeSentinel = true;
        }
    }

    //
    // Class to create a background thread designed for playing sounds.  The background sound thread
    // will play event-specific or other sounds from the configured sound directory or play nag sounds
    // when their associated ErrorMessageOverlay are being displayed.  This class is event based
    // using the Microsoft Composite Prism event system (EventAggregator objeccts.)  The setup is to play
    // nag sounds in a loop when there is no pending event sound.
    //
    public class SoundManager : ISoundManager, IDisposable
    {
        private SpeechSynthesizer mSpeaker = new SpeechSynthesizer();
        private System.Media.SoundPlayer mPlayer = new System.Media.SoundPlayer();
        private IDisplayManagerInfo mInfo;
        private string mFilePath;
        private string mFallbackFilePath;
        private volatile bool mPlayNags;
        private int mNagIndex;
        private Queue<SoundInfo> mSoundQueue;
        private List<SoundInfo> mNagList;
        private volatile bool mDispose;
        private object mLockObject = new object();
        private TypeConverter mSoundLocalizer = TypeDescriptor.GetConverter(typeof(SoundFiles));
        private System.Globalization.CultureInfo mCurrentSpeakerCulture;

        //
        // To control sound processing, the EventManager of the provided info is used.  Sounds will
        // be played from the provided file path when a matching .wav file exists there; otherwise
        // the text of the sound is spoken.
        // Nag Sound behavior: When the playNags flag is set to true, the background sound thread will
        // cycle through the nag sounds while there are no other pending sounds;
        // The trigger sounds in this case are ones that require the user to respond such as Error Message Overlay situations.
        // During the background player's activies, the play nags flag can be dynamically turned on/off.
        // This allows an enabled nag system to play additional sounds other than nags and continue with
        // nag sounds that were interupted.
        public SoundManager(IDisplayManagerInfo info, string filePath = null, bool playNags = false, string fallbackFilePath = null)
        {
            mInfo = info;

            // set the speaker to the desired language
            mSpeaker.Rate = 1;
            mSpeaker.Volume = 100;
            SetSpeakerForNewCulture(info.SelectedLanguage);

            mSoundQueue = new Queue<SoundInfo>();
            mNagList = new List<SoundInfo>();
            mNagIndex = 0;
            mPlayNags = playNags;
            mFilePath = filePath;
            mFallbackFilePath = fallbackFilePath;
            mDispose = false;

            // The thread is a background thread so it never keeps the process alive if Dispose is
            // not called.
            var backgroundThread = new System.Threading.Thread(BackgroundPlayer) { IsBackground = true, Name = "SoundPlayerBackgroundThread" };
            backgroundThread.Start();

            // Setup listening events
            mInfo.EventManager.GetEvent<SoundRequestEvent>().Subscribe(OnSoundRequestEvent, true);
            mInfo.EventManager.GetEvent<SoundStopNagRequestEvent>().Subscribe(OnSoundStopNagEvent, true);
            mInfo.EventManager.GetEvent<CultureChangedEvent>().Subscribe(OnCultureChanged, true);
        }

        public void Dispose()
        {
            mInfo.EventManager.GetEvent<SoundStopNagRequestEvent>().Unsubscribe(OnSoundStopNagEvent);
            mInfo.EventManager.GetEvent<SoundRequestEvent>().Unsubscribe(OnSoundRequestEvent);
            mInfo.EventManager.GetEvent<CultureChangedEvent>().Unsubscribe(OnCultureChanged);
            // The flag is set and pulsed under the lock so a player waiting in Monitor.Wait wakes
            // up, sees dispose, and exits. The speaker is disposed by the player thread, not here.
            lock (mLockObject)
            {
                mDispose = true;
                System.Threading.Monitor.Pulse(mLockObject);
            }
        }

        private void SetSpeakerForNewCulture(Languages language)
        {
            mCurrentSpeakerCulture = new System.Globalization.CultureInfo(language.ToCultureString());
            // The null check matters after disposal, when the player thread has cleared mSpeaker.
            if (mSpeaker != null)
                mSpeaker.SelectVoiceByHints(VoiceGender.Female, VoiceAge.Adult, 0, mCurrentSpeakerCulture);
        }

        private void OnCultureChanged(Languages newLanguage)
        {
            OnSoundRequestEvent(new SoundInfo(newLanguage));
        }

        private void OnSoundRequestEvent(SoundInfo request)
        {
            lock (mLockObject)
            {
                // Once sounds go only to the queue. Every other option is also added to the nag
                // list, where it stays until a stop-nag request removes it by SoundFile.
                if (request.PlayOption == SoundInfo.PlayOptions.Once)
                {
                    mSoundQueue.Enqueue(request);
                }
                else
                {
                    mNagList.Add(request);
                    // While nagging is off, a Nag or ForceNag request is also queued so it plays
                    // once right away. OnlyIfNag is never queued, so it is heard only when nags
                    // are cycling.
                    if (!mPlayNags && request.PlayOption != SoundInfo.PlayOptions.OnlyIfNag)
                    {
                        mSoundQueue.Enqueue(request);
                    }
                }
                System.Threading.Monitor.Pulse(mLockObject);
            }
        }

        //mLockObject must be held for this method
        private bool PendingNag()
        {
            // A ForceNag entry counts as pending even when play nags is off, so forced reminders
            // keep repeating regardless of the setting.
            return (mPlayNags && mNagList.Count > 0) || mNagList.Any(n => n.PlayOption == SoundInfo.PlayOptions.ForceNag);
        }

        private void OnSoundStopNagEvent(SoundFiles soundFile)
        {
            lock(mLockObject) 
            {
                // This removes every entry with that SoundFile, including duplicates. It does not
                // pulse, because a smaller list can only reduce the work for the player.
                mNagList.RemoveAll(n => n.SoundFile == soundFile);
            }
        }

        public void ChangeNagSetting(bool enabled)
        {
            lock (mLockObject)
            {
                mPlayNags = enabled;

                // spring the player back to life if needed
                if (PendingNag())
                {
                    System.Threading.Monitor.Pulse(mLockObject);
                }
            }
        }

        // Loop which will wait for the event driven sound events and/or play nag sounds when there are no
        // other sounds pending.
        private void BackgroundPlayer()
        {
            while (true)
            {
                SoundInfo soundInfo = null;

                // wait until there is a sound to play and enabled to do so
                lock (mLockObject)
                {
                    // The wait loop re-checks its condition after every wake, because Pulse is
                    // sent both for new sounds and for dispose, and a pulse can arrive when
                    // nothing is playable. It sleeps only while the queue is empty, no nag is
                    // pending and dispose has not been requested.
                    while (mSoundQueue.Count == 0 && new Func<bool>(PendingNag)() == false && !mDispose)
                    {
                        System.Threading.Monitor.Wait(mLockObject);
                    }

                    if (!mDispose)
                    {

                        // normal events have priority over nag sounds
                        if (mSoundQueue.Count > 0)
                        {
                            soundInfo = mSoundQueue.Dequeue();
                        }
                        else
                        {
                            // The nag list can shrink between passes when a stop-nag request
                            // removes entries, so the index is wrapped here before use. For
                            // example, with an index of 3 and a list cut to 2 entries, playback
                            // restarts at entry 0.
                            if (mNagIndex >= mNagList.Count)
                            {
                                mNagIndex = 0;
                            }
                            soundInfo = mNagList[mNagIndex++];

                            // if the nag setting was changed while waiting above, check the switch option.
                            if (!mPlayNags && soundInfo.PlayOption != SoundInfo.PlayOptions.ForceNag)
                            {
                                continue;   // back to while statement at start
                            }
                        }
                    }
                }

                // This is checked outside the lock so the speaker is disposed on this thread, the
                // only thread that speaks with it. When dispose is set, soundInfo is still null,
                // so returning here keeps the null from reaching the play code below.
                if (mDispose)
                {
                    Common.Log.Write("Disposing BackgroundPlayer");
                    mSpeaker?.Dispose();
                    mSpeaker = null;
                    return;
                }

                try
                {
                    // A language change is queued as a sentinel rather than applied at once, so
                    // the voice never changes while Speak is running on this thread. It also takes
                    // effect in order with the sounds already queued ahead of it.
                    if (soundInfo.IsLanguageChangeSentinel)
                    {
                        SetSpeakerForNewCulture(soundInfo.NewLanguage);
                    }
                    else
                    {
                        String filename = Enum.GetName(typeof (SoundFiles), soundInfo.SoundFile) + ".wav";
                        string path = mFilePath != null ? Path.Combine(mFilePath, filename) : null;
                        // A matching .wav file in the configured directory takes precedence over
                        // speech. When no file path was given, speech is always used. The fallback
                        // file path is stored but is not read here.
                        if (path != null && File.Exists(path))
                        {
                            Common.Log.Write("Playing sound file " + path);

                            mPlayer.SoundLocation = path;
                            mPlayer.PlaySync();
                        }
                        else if(soundInfo.TextToSpeak != null)
                        {
                            mSpeaker.Speak(soundInfo.TextToSpeak);
                        }
                        else
                        {
                            // Without custom text, the localized name of the sound is spoken,
                            // using the culture last set by a sentinel.
                            mSpeaker.Speak(soundInfo.SoundFile.GetLocalizedText(mCurrentSpeakerCulture, mSoundLocalizer));
                        }
                    }
                }
                catch (Exception e)
                {
                    Common.Log.Write(e);
                }
            }
        }
    }
    #endregion

    #region Composite Prism Event Objects

    // Defining generic events to allow for type-safe specification
    // of Subscription and Publication.  Each inherits the pubsub events from CompositePresentation class
    // the generic T specifies the type of object that is sent on the messages.  The intention is that the message
    // will stay constant so the payload can include the information for that event.  The payload is intended
    // to be the record identifier (primary key) for that event (the database record affected)

    public class EmployeeUpdateEvent : CompositePresentationEvent<int> { }
    public class LocationUpdateEvent : CompositePresentationEvent<int> { }
    public class GroupUpdateEvent : CompositePresentationEvent<int> { }
    public class TemplateUpdateEvent : CompositePresentationEvent<int> { }
    public class VerificationUpdateEvent : CompositePresentationEvent<int> { }
    public class DeviceUpdateEvent : CompositePresentationEvent<int> { }
    public class ToolUpdateEvent : CompositePresentationEvent<List<int>> { }
    public class PocketUpdateEvent : CompositePresentationEvent<int> { }
    public class CompartmentUpdateEvent : CompositePresentationEvent<List<int>> { }
    public class MasterToolUpdateEvent : CompositePresentationEvent<List<int>> { }
    public class MaintenanceTypeUpdateEvent : CompositePresentationEvent<int> { }
    public class UnitUpdateEvent : CompositePresentationEvent<int> { }
    public class CertificationUpdateEvent : CompositePresentationEvent<int> { }
    public class StatusTypeUpdateEvent : CompositePresentationEvent<int> { }
    public class ShiftUpdateEvent : CompositePresentationEvent<int> { }
    public class DefaultToolUpdateEvent : CompositePresentationEvent<List<int>> { }
    public class DeviceInventorySyncEvent : CompositePresentationEvent<int> { }
    public class LocalFileServerUpdatedEvent : CompositePresentationEvent<int> { }
    public class LocationGenericUpdateEvent : CompositePresentationEvent<int> { }
    #endregion
}
