/*
 * Holds the caption, sub text and background for a user function button, plus an AdvancedCommand
 * that can always execute and calls the supplied action. Each press is therefore logged and
 * handled at the given condition location, with the given handler type.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;

using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
    public class GenericUserCommandVM : IGenericUserFunction
    {
        public string Caption { get; }
        public string SubText { get; }
        public ICommand SpecialCommand { get; }
        public Brush BackgroundBrush { get; }

        public GenericUserCommandVM(string caption, string subText, Brush background, Action executeCallback, IDisplayManagerInfo info, ConditionLocations conditionLocation, HandlerType? handlerTypeOverride = HandlerType.DisplayOverlay_Background)
        {
            this.Caption = caption;
            this.SubText = subText;
            this.BackgroundBrush = background;
            // Because AdvancedCommand blocks re-entry, a second press while executeCallback is
            // still running is ignored.
            this.SpecialCommand = new AdvancedCommand(info.ErrorHandlerFactory, conditionLocation, handlerTypeOverride)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => executeCallback.Invoke(),
            };
        }
    }
}
