/*
 * Defines the contract every tool picker view model offers its view. There are two lists of tools,
 * not selected and selected, and each has a label, a collection view and commands to move one
 * item, move all items or edit an item. The contract also has finish and special-function labels
 * and commands, a primary header and a desktop-mode flag.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Common;
using ToolControlDatabase.DisplayClasses;
using ToolControlGUI.PersonalTools;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using HelpMenuKey = ToolControlSystem.Enums.HelpMenuKey;

namespace ToolControlGUI.Tools.Selectors
{
    public abstract class AbstractToolSelectVM: 
        AbstractStandardDeviceOverlayVM, IToolGridDevice
    {
        /// <summary>
        /// Every selector gets the Undefined help key and false for the fourth base argument. Only
        /// the instruction text, the info and the finish callback vary between subclasses.
        /// </summary>
        protected AbstractToolSelectVM(string userInstructions, IDisplayManagerInfo info, Action<OverlayFinishTypes> onFinishedCallback = null)
            : base(userInstructions, info, HelpMenuKey.Undefined, false, onFinishedCallback: onFinishedCallback)
        {
        }

        public abstract bool DesktopMode { get; }
        public abstract string PrimaryHeader { get; }


        public abstract string NotSelectedLabel { get; }
        /// <summary>
        /// The setter is protected so that a subclass can assign the view after it has built its
        /// own collection.
        /// </summary>
        public abstract ICollectionView NotSelectedCollectionView { get; protected set; }
        public abstract ICommand SelectCommand { get; }
        public abstract ICommand SelectAllCommand { get; }
        public abstract ICommand EditNotSelectedInstanceCommand { get; }

        public abstract string SelectedLabel { get; }
        public abstract ICollectionView SelectedCollectionView { get; protected set; }
        public abstract ICommand ClearCommand { get; }
        public abstract ICommand ClearAllCommand { get; }
        public abstract ICommand EditSelectedInstanceCommand { get; }

        public abstract string FinishLabel { get; }

        public abstract string SpecialFunctionLabel { get; }
        public abstract ICommand SpecialFunctionCommand { get; }
    }
}
