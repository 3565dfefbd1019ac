/*
 * Lets the user edit a quantity monitor's minimum, maximum, reorder point and reorder quantity as
 * text fields filled from the monitor's nullable decimals. Save parses all four strings, passes
 * them with the monitor to a validator, and only when no errors come back writes them onto the
 * monitor and flags it changed. Cancel only records the cancel. Both paths end in OnFinished,
 * which hands the caller's callback the cancelled flag before the base close runs.
 */
using System;
using System.Collections.Generic;
using ToolControlDatabase.Update;
using ToolControlDatabase.Validators;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
namespace ToolControlGUI.Locations.ToolQuantityMonitors
{
    /// <summary>
    /// Edits the four limits as text. Blank means null; the item changes only after every field
    /// parses and validates.
    /// </summary>
    public class ToolQuantityMonitorOverlayVM : AbstractOverlayVM
    {
        private Action<bool> mCallback;
        /// <summary>
        /// Stays false unless Cancel runs, so a completed save reports false to the callback.
        /// </summary>
        private bool mCancelled;
        public WcfToolQuantityMonitor QuantityMonitor { get; }
        public string Minimum { get; set; }
        public string Maximum { get; set; }
        public string ReorderPoint { get; set; }
        public string ReorderQuantity { get; set; }
        public ToolQuantityMonitorOverlayVM(IDisplayManagerInfo info, WcfToolQuantityMonitor qtyMonitor, Action<bool> callback) : base(info)
        {
            mCallback = callback;
            QuantityMonitor = qtyMonitor;
            // A null limit becomes a null string and shows blank; StringToDecimal maps blank back
            // to null, so an unset limit stays unset after saving.
            Minimum = qtyMonitor.Minimum?.ToString();
            Maximum = qtyMonitor.Maximum?.ToString();
            ReorderPoint = qtyMonitor.ReorderPoint?.ToString();
            ReorderQuantity = qtyMonitor.ReorderQuantity?.ToString();
            // Both commands are always enabled; bad input on Save is reported by throwing, not by
            // disabling the button.
            SaveCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.SaveToolAssemblyTerminalGui, HandlerType.DisplayOverlay_Background) { CanExecuteDelegate = x => true, ExecuteDelegate = x => SaveCommandExecute() };
            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.CancelToolAssemblyTerminalGui, HandlerType.DisplayOverlay_Background) { CanExecuteDelegate = x => true, ExecuteDelegate = x => CancelCommandExecute() };
        }

        public System.Windows.Input.ICommand SaveCommand { get; }
        /// <summary>
        /// All four fields parse before validation, so the first bad number throws before the
        /// limits are compared; nothing is written on failure.
        /// </summary>
        private void SaveCommandExecute()
        {
            var min = StringToDecimal(Minimum, FieldTypes.Minimum);
            var max = StringToDecimal(Maximum, FieldTypes.Maximum);
            var reorderPoint = StringToDecimal(ReorderPoint, FieldTypes.ReorderPoint);
            var reorderQty = StringToDecimal(ReorderQuantity, FieldTypes.ReorderQuantity);
            var validation = WcfToolQuantityMonitorValidator.Validate(QuantityMonitor, min, max, reorderPoint,
                reorderQty);
            // Any error stops here, before the assignments below, so the monitor keeps its old
            // values.
            if (validation.Count > 0)
            {
                throw new ToolControlValidationException(ConditionLocations.SaveToolAssemblyTerminalGui,
                    validation);
            }

            QuantityMonitor.Minimum = min;
            QuantityMonitor.Maximum = max;
            QuantityMonitor.ReorderPoint = reorderPoint;
            QuantityMonitor.ReorderQuantity = reorderQty;
            // Marks the item so GetUpdate picks it up.
            QuantityMonitor.IsChanged = true;
            OnFinished();
        }
        private decimal? StringToDecimal(string value, FieldTypes fieldType)
        {
            // Whitespace counts as blank too: "  " gives null, not a parse error.
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            // Parses with the current culture, so "1,5" and "1.5" differ by locale.
            if (decimal.TryParse(value, out var result))
            {
                return result;
            }
            // The error carries the field type and the rejected text, so the failing field is
            // identifiable.
            throw new ToolControlValidationException(ConditionLocations.ValidateToolAssemblyTerminalGui,
                new List<ValidationError>{new ValidationError(-1, ValidationErrorTypes.Invalid,
                    fieldType, value)});
        }
        public System.Windows.Input.ICommand CancelCommand { get; }
        private void CancelCommandExecute()
        {
            // For example, a user who edits Minimum and then cancels leaves the monitor untouched
            // and the callback receives true.
            mCancelled = true;
            OnFinished();
        }

        /// <summary>
        /// The callback runs before base closing, reporting whether the user cancelled.
        /// </summary>
        protected override void OnFinished()
        {
            // A null callback is skipped, and closing still happens.
            mCallback?.Invoke(mCancelled);
            base.OnFinished();
        }
    }
}
