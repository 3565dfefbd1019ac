/*
 * Lets the user pick a delivery recipient and a tool courier from lists the caller supplies, and
 * reports the pair through a callback. Finish is enabled only while both are selected. Finish and
 * Cancel both call OnFinished before the callback; Cancel passes two nulls. The remaining
 * IStandardDeviceOverlay commands are built with CanExecute false and empty bodies, so those
 * buttons stay disabled.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    public class ToolDeliveryEmployeeSelectOverlayVM : AbstractOverlayVM, IStandardDeviceOverlay
    {
        #region view model properties

        public List<WcfEmployee> DeliveryRecipients
        {
            get => mDeliveryRecipients;
            set
            {
                // The caller's list is stored as is and is not copied.
                mDeliveryRecipients = value;
                OnPropertyChanged(nameof(DeliveryRecipients));
            }
        }

        public List<WcfEmployee> ToolCouriers
        {
            get => mToolCouriers;
            set
            {
                mToolCouriers = value;
                OnPropertyChanged(nameof(ToolCouriers));
            }
        }

        public WcfEmployee SelectedRecipient
        {
            get => mSelectedRecipient;
            set
            {
                // Finish's CanExecute reads this value together with SelectedCourier.
                mSelectedRecipient = value;
                OnPropertyChanged(nameof(SelectedRecipient));
            }
        }

        public WcfEmployee SelectedCourier
        {
            get => mSelectedCourier;
            set
            {
                mSelectedCourier = value;
                OnPropertyChanged(nameof(SelectedCourier));
            }
        }

        public string UserInstructions { get; }

        public ICommand FinishCommand { get; }
        public ICommand CancelCommand { get; }

        private void FinishExecute()
        {
            // The overlay is finished before the callback runs, and a null callback is skipped.
            OnFinished();
            mCallback?.Invoke(SelectedRecipient, SelectedCourier);
        }

        private void CancelExecute()
        {
            OnFinished();
            // A pair of nulls is how a cancel reaches the caller, because Finish can never pass a
            // null selection.
            mCallback?.Invoke(null, null);
        }

        #region part of IStandardDeviceOverlay


        /// <summary>
        /// useless for this window
        /// </summary>
        public ICommand HelpCommand { get; }
        /// <summary>
        /// These commands exist only to satisfy the interface.
        /// </summary>
        public ICommand QrCommand { get; }
        public ICommand DiagnosticsCommand { get; }
        public ICommand SettingsCommand { get; }
        public ICommand AdvanceCommand { get; }


        #endregion

        #endregion

        /// <summary>
        /// The recipient is the first argument and the courier the second.
        /// </summary>
        private Action<WcfEmployee, WcfEmployee> mCallback;
        private List<WcfEmployee> mDeliveryRecipients;
        private List<WcfEmployee> mToolCouriers;
        private WcfEmployee mSelectedRecipient;
        private WcfEmployee mSelectedCourier;


        public ToolDeliveryEmployeeSelectOverlayVM(IDisplayManagerInfo info, List<WcfEmployee> recipients, List<WcfEmployee> couriers, Action<WcfEmployee, WcfEmployee> callback) : base(info)
        {
            UserInstructions = GUIStrings.ToolDeliveryEmployeeSelection;

            DeliveryRecipients = recipients;
            ToolCouriers = couriers;
            mCallback = callback;

            #region part of IStandardDeviceOverlay

            // Every command here uses the DisplayOverlay_Background handler type.
            FinishCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.OverlayTool_FinishCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = _ => SelectedRecipient != null && SelectedCourier != null,
                ExecuteDelegate = _ => FinishExecute()
            };
            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.OverlayTool_CancelCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = _ => true,
                ExecuteDelegate = _ => CancelExecute()
            };
            // A disabled command with an empty body, kept only so the interface member is never
            // null.
            DiagnosticsCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.OverlayTool_DiagnosticsCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = _ => false, 
                ExecuteDelegate = _ => { }
            };
            SettingsCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.OverlayTool_SettingsCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = _ => false, 
                ExecuteDelegate = _ => { }
            };
            HelpCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.OverlayTool_HelpCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = _ => false, 
                ExecuteDelegate = _ => { }
            };
            QrCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.OverlayTool_QrCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = _ => false, 
                ExecuteDelegate = _ => { }
            };
            // Unlike the other disabled commands, this one uses its own delivery-specific
            // condition location.
            AdvanceCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolDeliveryEmployeeSelectOverlay_AdvanceCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = _ => false, 
                ExecuteDelegate = _ => { }
            };

            #endregion
        }
        
    }
}
