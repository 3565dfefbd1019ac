using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Common;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Validators;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlGUI.Shared;

namespace ToolControlGUI.Tools {
	public class ColorTagEditOverlayVM : AbstractStandardDeviceOverlayVM {
		/// <summary>
		/// the callback
		/// </summary>
		private readonly Action<int?>
			mCallback;

		/// <summary>
		/// the tool we are replacing
		/// </summary>
		private readonly int
			mToolId;

		/// <summary>
		/// editable indexes range from MIN_COLOR_SELECT_INDEX to MAX_COLOR_SELECT_INDEX
		/// </summary>
		private const int
			MAX_COLOR_SELECT_INDEX = 7,
			MIN_COLOR_SELECT_INDEX = 1;

		/// <summary>
		/// uses current color select index as its index to color select list and move to next index
		/// </summary>
		public ICommand SelectNextColorCommand { get; }

		/// <summary>
		/// erases the last selected color and moves back to its index
		/// </summary>
		public ICommand EraseLastColorCommand { get; }

		/// <summary>
		/// Colors currently selected
		/// </summary>
		public ObservableCollectionRange<ZoomIdColorSelectButton> SelectedColors { get; private set; }

		/// <summary>
		/// is the entered color id valid
		/// </summary>
		public bool ColorIdIsValid
		{
			get {
				return mColorIdIsValid;
			}

			private set {
				mColorIdIsValid = value;
				OnPropertyChanged(nameof(ColorIdIsValid));
			}
		}

		/// <summary>
		/// The View Model constructor
		/// </summary>
		public ColorTagEditOverlayVM(IDisplayManagerInfo info, int toolId, Action<int?> callback)
			: base(GUIStrings.New + ": " + GUIStrings.ColorIdTag, info, HelpMenuKey.ColorTagEditOverlayVM, false) {
			mCallback = callback;
			mToolId = toolId;

			// The palette offers every defined TagColors value.
			ColorSelectList = Enum.GetValues(typeof(TagColors)).Cast<TagColors>().Select(z => new ZoomIdColorSelectButton(z, false)).ToList();
			// The tag has nine slots. The first and last are fixed colours, and only slots 1 to 7
			// can be edited.
			var colorList = new List<ZoomIdColorSelectButton>() {
				new ZoomIdColorSelectButton(TagColors.Green, true), //1
				new ZoomIdColorSelectButton(TagColors.Blank), //2
				new ZoomIdColorSelectButton(TagColors.Blank), //3
				new ZoomIdColorSelectButton(TagColors.Blank), //4
				new ZoomIdColorSelectButton(TagColors.Blank), //5
				new ZoomIdColorSelectButton(TagColors.Blank), //6
				new ZoomIdColorSelectButton(TagColors.Blank), //7
				new ZoomIdColorSelectButton(TagColors.Blank), //8
				new ZoomIdColorSelectButton(TagColors.Red, true), //Leave in the red color directly
			};
			// The collection is created on the UI thread so that bindings to it belong to that
			// thread.
			ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => {
				SelectedColors = new ObservableCollectionRange<ZoomIdColorSelectButton>(colorList);
			});

			EraseLastColorCommand = new AdvancedCommand(info.ErrorHandlerFactory,
				ConditionLocations.ColorTagEditOverlayVM_EraseLastColorCommand,
				HandlerType.DisplayOverlay_Background, true) {
				CanExecuteDelegate = x => EraseLastColorCommandCanExecute (),
				ExecuteDelegate = x => EraseLastColorCommandExecute()
			};

			SelectNextColorCommand = new AdvancedCommand(info.ErrorHandlerFactory,
				ConditionLocations.ColorTagEditOverlayVM_SelectNextColorCommand,
				HandlerType.DisplayOverlay_Background, true) {
				CanExecuteDelegate = x => SelectNextColorCommandCanExecute (),
				ExecuteDelegate = x => SelectNextColorCommandExecute((TagColors)x)
			};
		} //ColorTagEditOverlayVM ()

		/// <summary>
		/// specific business logic that may disable or enable the finish command
		/// </summary>
		protected override bool FinishCommandCanExecute()
		{
			return ColorIdIsValid;
		} //FinishCommandCanExecute ()

		/// <summary>
		/// decide if the business logic will allow the erase last color command
		/// </summary>
		private bool EraseLastColorCommandCanExecute()
		{
			// At index 1 nothing has been entered, so there is nothing to erase.
			return CurrentColorSelectIndex != MIN_COLOR_SELECT_INDEX;
		} //EraseLastColorCommandCanExecute ()

		/// <summary>
		/// Erase the last selected color in SelectedColors
		/// </summary>
		private void EraseLastColorCommandExecute()
		{
			if (!EraseLastColorCommandCanExecute()) {
				return;
			}

			//Move to the previous index and mark it as blank
			if (CurrentColorSelectIndex == -1) {
				CurrentColorSelectIndex = MAX_COLOR_SELECT_INDEX;
				CheckForValidTagEntered();
				//since we have reverted to invalid here, we haven;t actually decreased it by moving, so this works out to -1 or no change
			} else {
				CurrentColorSelectIndex--;
			}

			SelectedColors[CurrentColorSelectIndex].Change(TagColors.Blank);
		} //EraseLastColorCommandExecute ()

		/// <summary>
		/// decide if the business logic will allow the select next color command
		/// </summary>
		private bool SelectNextColorCommandCanExecute()
		{
			return CurrentColorSelectIndex != -1;
		} //SelectNextColorCommandCanExecute ()

		/// <summary>
		/// Select the current color for this SelectedColors index
		/// </summary>
		/// <param name="nextColor">the color to select for this index</param>
		private void SelectNextColorCommandExecute(TagColors nextColor)
		{
			if (!SelectNextColorCommandCanExecute()) {
				return;
			}

			var buttonCurrentlyHereToChange = SelectedColors[CurrentColorSelectIndex];
			buttonCurrentlyHereToChange.Change(nextColor);
			// Filling slot 7 sets the index to -1, which blocks further colour entry and triggers
			// validation.
			if (CurrentColorSelectIndex == MAX_COLOR_SELECT_INDEX) {
				CurrentColorSelectIndex = -1;
				//all colors entered, check whether the tag is valid
				CheckForValidTagEntered();
			} else {
				CurrentColorSelectIndex++;
			} //else
		} //SelectNextColorCommandExecute ()

		/// <summary>
		/// Enable the done button if there is enough information to get a valid tag
		/// </summary>
		private void CheckForValidTagEntered()
		{
			var isValid = false;
			// The stored id is cleared before validation, so a failed check never leaves an
			// earlier valid id behind.
			mExtractedColorId = null;
			var extractedColorId = -1;

			//check here if ready to check
			if (mCurrentColorSelectIndex == -1) {
				extractedColorId = ExtractIntFromCollection();
				isValid = WcfToolValidator.ValidateColorTagValueOnly(extractedColorId, mToolId, out ValidationError err);
				if (!isValid) {
					// An invalid complete tag shows the validation error, and Finish stays
					// disabled.
					new ErrorMessageOverlayVM(new ToolControlValidationException(ConditionLocations.ValidateColorTag_Valid_Error, new List<ValidationError>() { err }), Info).Launch();
				} //if
			} //if

			//allow the tag to go through
			if (isValid) {
				ColorIdIsValid = true;
				mExtractedColorId = extractedColorId;
			}
			else {
				//be sure a valid ID is gone
				ColorIdIsValid = false;
				mExtractedColorId = null;
			} //else
		} //CheckForValidTagEntered ()

		/// <summary>
		/// Extract the int from the colors selected
		/// </summary>
		private int ExtractIntFromCollection()
		{
			//4 bits per color, 7 colors
			var byteArray = new byte[4];
			var globalIndex = 0;
			for (var buttonIndex = MAX_COLOR_SELECT_INDEX; buttonIndex >= MIN_COLOR_SELECT_INDEX; buttonIndex--) {
				var currentColor = (int) SelectedColors[buttonIndex].ZoomIdColor;
				var index = globalIndex/2;
				var first = (globalIndex%2) == 0;//we are starting at the low order bits on each byte
				var currentByte = byteArray[index];
				if (first) {
					currentByte &= 0xf0;
					// Colour values must fit in four bits, or they spill into the next nibble.
					currentByte |= (byte)currentColor;
				} else {
					currentByte &= 0x0f;
					currentByte |= (byte)(currentColor << 4);
				} //else
				byteArray[index] = currentByte;
				globalIndex++;
			} //for
			// BitConverter uses the machine's byte order. On little-endian Windows, byte 0 holds
			// the lowest bits.
			return BitConverter.ToInt32(byteArray, 0);
		} //ExtractIntFromCollection ()

		/// <summary>
		/// the color tag the wcf and database want
		/// </summary>
		private int? mExtractedColorId;

		/// <summary>
		/// keep track of the color selection buttons to ensure valid tag and user experience
		/// </summary>
		public int CurrentColorSelectIndex
		{
			get { return mCurrentColorSelectIndex; }
			set {
				mCurrentColorSelectIndex = value;
				OnPropertyChanged(nameof(CurrentColorSelectIndex));
			}
		}

		/// <summary>
		/// All possible colors for destination color selection buttons
		/// </summary>
		public List<ZoomIdColorSelectButton> ColorSelectList { get; }

		/// <summary>
		/// keep track of the color selection buttons to ensure valid tag and user experience
		/// </summary>
		private int mCurrentColorSelectIndex = MIN_COLOR_SELECT_INDEX;

		/// <summary>
		/// what to do when we are finished
		/// </summary>
		protected override void OnFinished()
		{
			// The callback receives null unless a complete tag passed validation.
			mCallback?.Invoke(mExtractedColorId);
			base.OnFinished();
		} //OnFinished ()

		private bool mColorIdIsValid = false;
	} //ColorTagEditOverlayVM
} //ToolControlGUI.Tools
