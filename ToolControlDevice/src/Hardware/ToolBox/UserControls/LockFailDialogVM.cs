/*
 * Overlay shown when a lock operation fails. It offers retry, cancel, continue and shutdown, and
 * passes retry, cancel and continue to an IDeviceChangeStateTransitionHelper, while shutdown
 * publishes a shutdown request event. Each of these actions sets ProcessIsActive, which disables
 * every command until RetryCallback clears it. Close ends the overlay. Apart from retry, the
 * commands are also gated by Enable flags that are fixed at construction.
 */
using ToolControlDevice.Hardware.Interfaces;
using ToolControlGUI;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.Devices;
using System;
using System.Windows.Input;
using System.Windows;

namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
   public class LockFailDialogVM : AbstractOverlayVM
   {
      /// <summary>
      /// While true, every command's CanExecute returns false.
      /// </summary>
      private bool mProcessIsActive = false;
      private readonly IDeviceChangeStateTransitionHelper mItem;
      private readonly IDisplayManagerInfo mInfo;

      public ICommand RetryCommand { get; }
      public ICommand CancelCommand { get; }
      public ICommand DiagnosticsCommand { get; }
      public ICommand ShutdownCommand { get; }
      public ICommand ContinueCommand { get; }

      public bool ProcessIsActive
      {
         get { return mProcessIsActive; }
         set
         {
            mProcessIsActive = value;
            OnPropertyChanged("ProcessIsActive");
            // InvalidateRequerySuggested makes WPF re-evaluate CanExecute for bound buttons, and
            // dispatching it runs it on the UI thread whichever thread sets the property.
            Application.Current.Dispatcher.Invoke(new Action(() => CommandManager.InvalidateRequerySuggested()));
         }
      }

      public string ErrorMessage { get; }
      public string RetryMessage { get; }
      public bool EnableShutdown { get; }
      public bool EnableDiagnostics { get; }
      public bool EnableContinue { get; }
      public bool EnableCancel { get; }

      /// <summary>
      /// By default cancel is enabled and continue and shutdown are disabled; the dialog publishes
      /// itself at the end of construction.
      /// </summary>
      public LockFailDialogVM(IDisplayManagerInfo info, string errorMessage, string retryMessage, IDeviceChangeStateTransitionHelper item, bool enableContinue=false, bool enableShutdown=false, bool enableCancel= true)
      {
         mInfo = info;
         mItem = item;
         ErrorMessage = errorMessage;
         RetryMessage = retryMessage;
         EnableContinue = enableContinue;
         EnableDiagnostics = false;
         EnableShutdown = enableShutdown;
         EnableCancel = enableCancel;

         // Retry is gated only by the busy flag, so it is available whenever no action is in
         // progress.
         RetryCommand = new AdvancedCommand(
            info.ErrorHandlerFactory,
            ConditionLocations.Lock_Pin_Error_Retry)
         {
            CanExecuteDelegate = x => CommandCanExecute(),
            ExecuteDelegate = x => RetryCommandExecute()
         };
         CancelCommand = new AdvancedCommand(
            info.ErrorHandlerFactory,
            ConditionLocations.Lock_Pin_Error_Cancel)
         {
            CanExecuteDelegate = x => CommandCanExecute() && EnableCancel,
            ExecuteDelegate = x => CancelCommandExecute()
         };
         DiagnosticsCommand = new AdvancedCommand(
            info.ErrorHandlerFactory,
            ConditionLocations.Lock_Pin_Error_Diagnostics)
         {
            CanExecuteDelegate = x => CommandCanExecute() && EnableDiagnostics,
            ExecuteDelegate = x => DiagnosticsCommandExecute()
         };
         ShutdownCommand = new AdvancedCommand(
            info.ErrorHandlerFactory,
            ConditionLocations.Lock_Pin_Error_Shutdown)
         {
            CanExecuteDelegate = x => CommandCanExecute() && EnableShutdown,
            ExecuteDelegate = x => ShutdownCommandExecute()
         };
         ContinueCommand = new AdvancedCommand(
            info.ErrorHandlerFactory,
            ConditionLocations.Lock_Pin_Error_Continue)
         {
            CanExecuteDelegate = x => CommandCanExecute() && EnableContinue,
            ExecuteDelegate = x => ContinueCommandExecute()
         };
         info.EventManager.GetEvent<OverlayRequestEvent>().Publish(this);
      }

      /// <summary>
      /// Shared guard used by every command.
      /// </summary>
      private bool CommandCanExecute()
      {
         return !ProcessIsActive;
      }

      private void RetryCommandExecute()
      {
         // The busy flag is set before the call, so repeated presses cannot start a second retry
         // while the first is running.
         ProcessIsActive = true;
         mItem.Retry();
      }

      private void CancelCommandExecute()
      {
         ProcessIsActive = true;
         // Cancel and Continue both call Cancel and differ only in the flag: false here, true for
         // Continue.
         mItem.Cancel(false);
      }

      private void DiagnosticsCommandExecute()
      {
      }

      private void ShutdownCommandExecute()
      {
         ProcessIsActive = true;
         // Shutdown does not involve mItem; it publishes a full shutdown request with a reason
         // text.
         mInfo.EventManager.GetEvent<ShutdownRequestEvent>().Publish(new ShutdownRequestInfo(ShutdownTypes.Full, "Lock fail dialog"));
      }

      private void ContinueCommandExecute()
      {
         ProcessIsActive = true;
         mItem.Cancel(true);
      }

      /// <summary>
      /// Clears the busy flag so the user can choose again; the dialog stays open.
      /// </summary>
      public void RetryCallback()
      {
         ProcessIsActive = false;
      }

      /// <summary>
      /// Called by external event when the associated lock process completes, this removes the message overlay and cleans
      /// up the VM.
      /// </summary>
      public void Close()
      {
         OnFinished();
      }
   }
}
