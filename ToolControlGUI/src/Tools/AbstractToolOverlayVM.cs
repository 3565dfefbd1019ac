using System.ComponentModel;
using System.Windows.Input;
using Common;
using ToolControlDatabase.Validators;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlGUI.Shared;

namespace ToolControlGUI.Tools {
	/// <summary>
	/// basic view model
	/// </summary>
	/// <seealso cref="ToolEditOverlayVM"/>
	/// <seealso cref="ToolControlGUI.Shared.AbstractOverlayVM"/>
	public abstract class AbstractToolOverlayVM : AbstractOverlayVM {
		/// <summary>
		/// a collection view to assist with navigating the tools
		/// </summary>
		protected ICollectionView
			mToolCollectionView;

		/// <summary>
		/// user instructions
		/// </summary>
		public string UserInstructions
		{
			get { return mUserInstructions; }
			set {
				mUserInstructions = value;
				OnPropertyChanged(nameof(UserInstructions));
			}
		} //UserInstructions

		/// <summary>
		/// view model for all of the tool properties that may change
		/// </summary>
		public ToolChangeVM ToolChangeVM { get; protected set; }

		/// <summary>
		/// does this view model want the next and prev commands and is navigate enabled
		/// </summary>
		public bool SupportsNavigation { get; }

		/// <summary>
		/// navigate the collection
		/// </summary>
		public ICommand NavigateCollectionCommand { get; }

		/// <summary>
		/// does this view model want the save and undo commands and is save and undo enabled
		/// </summary>
		public bool SupportsSaveUndo { get; }

		/// <summary>
		/// perform save actions
		/// </summary>
		public ICommand SaveChangesCommand { get; }

		/// <summary>
		/// perform undo all changes
		/// </summary>
		public ICommand UndoChangesCommand { get; }

		/// <summary>
		/// Does this pass need to do anything different when the user changes the master tool?
		/// </summary>
		public bool SupportsChangeMasterToolCommand { get; }

		/// <summary>
		/// close the overlay
		/// </summary>
		public ICommand CloseCommand { get; }

		/// <summary>
		/// base class constructor
		/// </summary>
		protected AbstractToolOverlayVM(IDisplayManagerInfo info, bool supportsNavigation, bool supportsSaveUndo, bool statusEditOnly, bool supportsChangeMasterToolCommand)
			: base(info)
		{
			SupportsNavigation = supportsNavigation;
			SupportsSaveUndo = supportsSaveUndo;
			StatusEditOnly = statusEditOnly;
			SupportsChangeMasterToolCommand = supportsChangeMasterToolCommand;

			NavigateCollectionCommand = new AdvancedCommand(info.ErrorHandlerFactory,
				ConditionLocations.AbstractToolOverlayVM_NavigateCollectionCommand,
				HandlerType.DisplayOverlay_Background, true) {
				CanExecuteDelegate = x => NavigateCollectionCommandCanExecute(),
				ExecuteDelegate = x => NavigateCollectionCommandExecute((bool)x)
			};

			SaveChangesCommand = new AdvancedCommand(info.ErrorHandlerFactory,
				ConditionLocations.AbstractToolOverlayVM_SaveChangesCommand,
				HandlerType.DisplayOverlay_Background, true) {
				CanExecuteDelegate = x => SaveUndoChangesCommandsCanExecute(),
				ExecuteDelegate = x => SaveChangesCommandExecute()
			};

			UndoChangesCommand = new AdvancedCommand(info.ErrorHandlerFactory,
				ConditionLocations.AbstractToolOverlayVM_UndoChangesCommand,
				HandlerType.DisplayOverlay_Background, true) {
				CanExecuteDelegate = x => SaveUndoChangesCommandsCanExecute(),
				ExecuteDelegate = x => UndoChangesCommandExecute()
			};

			CloseCommand = new AdvancedCommand(info.ErrorHandlerFactory,
				ConditionLocations.AbstractToolOverlayVM_CloseCommand,
				HandlerType.DisplayOverlay_Background, true) {
				CanExecuteDelegate = x => true,
				ExecuteDelegate = x => CloseCommandExecute()
			};
		} //AbstractToolOverlayVM ()

		/// <summary>
		/// is this an edit of a current issue so we can only change status
		/// </summary>
		public bool StatusEditOnly { get; }

		/// <summary>
		/// is this view using a session tool where unsaved changes are possible
		/// </summary>
		public override bool IsChanged => ToolChangeVM?.SelectedToolDisplay?.IsChanged ?? false;

		/// <summary>
		/// cleanup due to changed tools
		/// </summary>
		protected virtual void CleanupSelectedTool()
		{
			// Every selected tool registers under the same key, so removing it from the old tool
			// must happen before the next tool registers.
			ToolChangeVM.SelectedToolDisplay?.ChangedCallbacks.Remove("AbstractToolOverlayVM");
		} //CleanupSelectedTool ()

		/// <summary>
		/// standard setup of a new tool
		/// </summary>
		protected void SelectedToolChanged(ToolControlDatabase.DisplayClasses.ToolDisplay tool)
		{
			CleanupSelectedTool();
			// The lambda captures this view model, so the tool holds a reference to it until
			// CleanupSelectedTool removes the key.
			tool.ChangedCallbacks.Add("AbstractToolOverlayVM", x => ToolChangeVM.Refresh());
			ToolChangeVM.SelectedToolChanged(tool);
			UserInstructions = GUIStrings.Editing + " " + tool.MasterTool.PartNumber;
		} //SelectedToolChanged ()

		/// <summary>
		/// what to do when we are finished
		/// </summary>
		protected override void OnFinished()
		{
			// Callbacks are removed before ToolChangeVM is disposed, because CleanupSelectedTool
			// dereferences ToolChangeVM.
			CleanupSelectedTool();
			ToolChangeVM?.Dispose ();
			base.OnFinished();
		} //OnFinished ()

		/// <summary>
		/// decide if the business logic will allow the navigate collection command
		/// </summary>
		private bool NavigateCollectionCommandCanExecute()
		{
			// When save and undo are supported, navigation is blocked while there are unsaved
			// edits, so moving to another tool cannot silently drop them.
			return SupportsNavigation && (!SupportsSaveUndo || !IsChanged);
		} //NavigateCollectionCommandCanExecute ()

		/// <summary>
		/// execute the navigate collection command
		/// </summary>
		private void NavigateCollectionCommandExecute(bool isMoveForward)
		{
			if (isMoveForward) {
				// Navigation wraps around: moving past the last item returns to the first, and
				// moving before the first goes to the last.
				ThreadHelper.MoveCurrentToNextOnUIThread(mToolCollectionView);
				if (mToolCollectionView.IsCurrentAfterLast) {
					ThreadHelper.MoveCurrentToFirstOnUIThread(mToolCollectionView);
				} //if
			} else {
				ThreadHelper.MoveCurrentToPreviousOnUIThread(mToolCollectionView);
				if (mToolCollectionView.IsCurrentBeforeFirst) {
					ThreadHelper.MoveCurrentToLastOnUIThread(mToolCollectionView);
				} //if
			} //else

			// CurrentItem is passed as is. The derived class decides how to interpret it,
			// including null when the view is empty.
			ChangeSelectedTool(mToolCollectionView.CurrentItem);
		} //NavigateCollectionCommandExecute ()

		/// <summary>
		/// Derived classes set up the tool that navigation has moved to, typically through
		/// SelectedToolChanged.
		/// </summary>
		protected abstract void ChangeSelectedTool(object collectionCurrentSelection);

		/// <summary>
		/// perform actions necessary to save the changes we have made to this tool
		/// </summary>
		/// <returns>true if we successfully saved, else false</returns>
		protected virtual bool SaveChangesCommandExecute()
		{
			// The base class never saves, so a close that asks to save only finishes when a
			// derived class overrides this and returns true.
			return false;
		} //SaveChangesCommandExecute ()

		/// <summary>
		/// decide if the business logic will allow the save changes or undo changes commands
		/// </summary>
		protected virtual bool SaveUndoChangesCommandsCanExecute()
		{
			return SupportsSaveUndo && IsChanged;
		} //SaveUndoChangesCommandsCanExecute ()

		/// <summary>
		/// perform actions necessary to undo the changes we have made to this tool
		/// </summary>
		protected virtual void UndoChangesCommandExecute()
		{
		} //UndoChangesCommandExecute ()

		/// <summary>
		/// close the app and implement the save changes command
		/// </summary>
		private void CloseCommandExecute()
		{
			// The prompt appears only when both save/undo support and unsaved changes are present;
			// otherwise the overlay closes at once.
			if (SupportsSaveUndo && IsChanged) {
				//unsaved changes, ask user if they really want to exit those changes
				Log.Write("Unsaved changes, asking user to confirm close");
				new DialogUnsavedChangesVM(Info, OnUnsavedChangesUserResponse).Launch();
			} else {
				OnFinished();
			} //else
		} //CloseCommandExecute ()

		/// <summary>
		/// called after asking the user if we should save their changes before leaving
		/// </summary>
		private void OnUnsavedChangesUserResponse(bool? saveChanges)
		{
			// A null answer means the user cancelled, so the overlay stays open. A failed save
			// also keeps it open.
			if (saveChanges == true) {
				//the user wants to save
				Log.Write("User selected save changes");
				if (SaveChangesCommandExecute()) {
					OnFinished();
				}
			} else if (saveChanges == false) {
				//the user wants to discard changes
				Log.Write("User selected discard changes");
				OnFinished();
			} else {
				Log.Write("User selected return to screen");
				//do nothing return to the overlay
			} //else
		} //OnUnsavedChangesUserResponse ()

		/// <summary>
		/// user's response to a discard changes intervention
		/// </summary>
		protected void OnDiscardChangesDialogResult(bool discardChanges)
		{
			Log.Write("User response to discard: " + discardChanges);
			if (discardChanges) {
				OnFinished();
			} //if
		} //OnDiscardChangesDialogResult ()

		private string mUserInstructions;
	} //AbstractToolOverlayVM
} //ToolControlGUI.Tools
