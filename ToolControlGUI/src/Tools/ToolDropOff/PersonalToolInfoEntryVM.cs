/*
 * Collects two text fields from the user and, on accept, builds a DurableDisplay from them for the
 * callback. Cancel, or accept with a blank Info1, hands null to the callback instead. The overlay
 * is published as soon as the object is built, and OnFinished always runs before the callback.
 */
using System;
using System.Windows.Input;
using ToolControlDatabase.DisplayClasses;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlSystem;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.ToolDropOff
{
    public class PersonalToolInfoEntryVM : AbstractOverlayVM
    {
        private Action<ToolDisplay> mCallback;
        public PersonalToolInfoEntryVM(IDisplayManagerInfo info, Action<ToolDisplay> callback)
        {
            mCallback = callback;
            // Both commands are always enabled; the only check on input is made later, in
            // GetPersonalTool.
            AcceptCommand = new SimpleCommand { CanExecuteDelegate = x => true, ExecuteDelegate = x => AcceptCommandExecute() };
            CancelCommand = new SimpleCommand { CanExecuteDelegate = x => true, ExecuteDelegate = x => CancelCommandExecute() };

            info.EventManager.GetEvent<OverlayRequestEvent>()
                            .Publish(this);
        }
        /// <summary>
        /// Used as the part number of the built tool. If it is null, empty or whitespace, no tool
        /// is built.
        /// </summary>
        private string mInfo1;
        public string Info1 
        { 
            get { return mInfo1; }
            set
            { 
                mInfo1 = value;
                // Raises the change notice so bound controls pick up the new text.
                OnPropertyChanged(nameof(Info1));
            }
        }
        private string mInfo2;
        public string Info2 
        {
            get { return mInfo2; }
            set
            {
                mInfo2 = value;
                OnPropertyChanged(nameof(Info2));
            }
        }
        /// <summary>
        /// Starts at 1 and becomes the Quantity of the built WcfTool.
        /// </summary>
        private decimal mQuantity = 1;
        public ICommand AcceptCommand { get; }
        public ICommand CancelCommand { get; }

        public ICommand QuantityUpCommand { get; }
        public ICommand QuantityDownCommand { get; }
        /// <summary>
        /// For example, Info1 "  " returns null, while Info1 "X1" returns a tool with id -1, part
        /// number X1 and Info2 as its description. The tool gets an empty WcfLocation, an empty
        /// status list, 0, and nulls for the remaining arguments.
        /// </summary>
        private ToolDisplay GetPersonalTool()
        {
            if (!String.IsNullOrWhiteSpace(Info1))
            {
                return new DurableDisplay(new WcfTool(-1) { Quantity = mQuantity },
                        new WcfMasterTool() { PartNumber = Info1, Description = Info2},
                        new WcfLocation(), string.Empty, new System.Collections.Generic.List<ToolControlSystem.DisplayClasses.ToolStatusDisplay>(), 0, null, null, null);
            }
            return null;
        }
        private void AcceptCommandExecute()
        {
            // Closes the overlay before handing back the result, which may be null.
            OnFinished();
            mCallback?.Invoke(GetPersonalTool());
            return;
        }
        private void CancelCommandExecute()
        {
            OnFinished();
            mCallback?.Invoke(null);
            return;
        }
    }
}
