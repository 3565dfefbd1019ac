/*
 * View model for an on-screen keyboard overlay. One of three key layouts fills four rows of key
 * lists. A shift index picks which list each row shows. Typed text is filtered by an optional
 * per-character validator, and a second validator controls whether Accept is enabled. Accept or
 * Cancel goes through Finish, which runs the overlay's finish handling and then the caller's
 * callback. Timed-out and manager-locked finishes pass null instead. A lock plus clearing the
 * delegate means the callback runs at most once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ToolControlSystem;
using ToolControlSystem.Enums;

using System.Windows.Controls;

using ToolControlSystem.LocalizedText;


namespace ToolControlGUI.Shared
{
	public class TouchScreenKeyboardOverlayVM : AbstractOverlayVM
	{
		private Action<string> mCallback;
		private int mShiftIndex;
		private readonly Func<string, bool> mValidator;
		private readonly Func<string, bool> mByCharValidator;

		public const int DEFAULT_MAX_CHARACTERS = 256;

		/// <summary>
		/// Public entry for prompts that may hide their text. No validators are passed, so every
		/// edit is kept and Accept is always enabled.
		/// </summary>
		public TouchScreenKeyboardOverlayVM(
			IDisplayManagerInfo info,
			TouchScreenKeyboardKeySets keySet,
			string userPrompt,
			string initialValue,
			Action<string> callback,
			bool hideText,
			int maxLength = DEFAULT_MAX_CHARACTERS,
			int inactivityTimeoutSeconds = 0)
			: this(info, keySet, userPrompt, initialValue, maxLength, callback, hideText, null, null, inactivityTimeoutSeconds)
		{
		}

		/// <summary>
		/// Public entry with validators. The hidden-text option is always off here.
		/// </summary>
		public TouchScreenKeyboardOverlayVM(
			IDisplayManagerInfo info,
			TouchScreenKeyboardKeySets keySet,
			string userPrompt,
			string initialValue,
			Action<string> callback,
			int maxLength = DEFAULT_MAX_CHARACTERS,
			Func<string, bool> validator = null,
			Func<string, bool> byCharValidator = null,
			int inactivityTimeoutSeconds = 0)
			: this(info, keySet, userPrompt, initialValue, maxLength, callback, false, validator, byCharValidator, inactivityTimeoutSeconds)
		{
		}

		/// <summary>
		/// Guards mCallback so two finish paths entering at once cannot both invoke it.
		/// </summary>
		readonly Object mInvokeCallbackLock = new Object();

		private TouchScreenKeyboardOverlayVM(
			IDisplayManagerInfo info,
			TouchScreenKeyboardKeySets keySet,
			string userPrompt,
			string initialValue,
			int maxLength,
			Action<string> callback,
			bool hideText = false,
			Func<string, bool> validator = null,
			Func<string, bool> byCharValidator = null,
			int inactivityTimeoutSeconds = 0)
			: base(info, inactivityTimeoutSeconds)
		{
			// Validators must be stored before Text is assigned below, because the Text setter
			// already consults mByCharValidator.
			mValidator = validator;
			mByCharValidator = byCharValidator;

			SupportsHideText = hideText;
			TextIsHidden = hideText;
			// Only the serial-number layout sets this. Nothing in this class changes the case of
			// Text itself.
			ForceUpperCase = keySet == TouchScreenKeyboardKeySets.SerialNumberEntry;
			// Any key set other than the three handled ones throws, so construction fails.
			KeySetInit(keySet);

			UserPrompt = userPrompt;
			mShiftIndex = 0;

			mCallback = callback;

			// Goes through the Text setter, so a per-character validator can reject the initial
			// value. In that case mText keeps its default of null.
			Text = initialValue ?? string.Empty;
			MaxLength = maxLength;

			CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.RelationshipKeyboardDialog_CancelCommand, HandlerType.DisplayOverlay_Background)
			{
				CanExecuteDelegate = x => true,
				ExecuteDelegate = x => CancelCommandExecute(),
			};

			AcceptCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.RelationshipKeyboardDialog_AcceptCommand, HandlerType.DisplayOverlay_Background)
			{
				CanExecuteDelegate = x => AcceptCommandCanExecute(),
				ExecuteDelegate = x => AcceptCommandExecute(x),
			};

			ShiftCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.RelationshipKeyboardDialog_ShiftKeyCommand, HandlerType.DisplayOverlay_Background)
			{
				CanExecuteDelegate = x => ShiftCommandCanExecute(),
				ExecuteDelegate = x => ShiftCommandExecute(),
			};

			ToggleShowHideTextCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.RelationshipKeyboardDialog_ToggleShowHideTextCommand, HandlerType.DisplayOverlay_Background)
			{
				CanExecuteDelegate = x => ToggleShowHideTextCommandCanExecute(),
				ExecuteDelegate = x => ToggleShowHideTextCommandExecute(),
			};

		}

		private void KeySetInit(TouchScreenKeyboardKeySets keySet)
		{
			switch (keySet)
			{
				case TouchScreenKeyboardKeySets.FullKeyboard:
					FullKeyboardCharSetInit();
					break;
				case TouchScreenKeyboardKeySets.SerialNumberEntry:
					SerialNumberCharSetInit();
					break;
				case TouchScreenKeyboardKeySets.TenKey:
					TenKeyCharSetInit();
					break;
				default:
					throw new NotImplementedException($"Keyset {keySet} not implemented");

			}
		}

		/// <summary>
		/// One key list per row and a single empty shift symbol. Shift is unsupported, so the index
		/// stays 0.
		/// </summary>
		private void SerialNumberCharSetInit()
		{
			ShiftKeySupported = false;
			mShiftIndex = 0;

			mCharSetsRow1 = new List<IEnumerable<char>>
			{
				"0123456789".ToCharArray(),
			};
			mCharSetsRow2 = new List<IEnumerable<char>>
			{
				"QWERTYUP".ToCharArray(),
			};
			mCharSetsRow3 = new List<IEnumerable<char>>
			{
				"ASDFGHJKL".ToCharArray(),
			};
			mCharSetsRow4 = new List<IEnumerable<char>>
			{
				"ZXCVBNM".ToCharArray(),
			};

			mShiftKeySymbolSet = new List<string>
			{
				string.Empty,
			};
		}

		/// <summary>
		/// Only this layout sets UseTenKeyFormat; the other layouts leave it false.
		/// </summary>
		private void TenKeyCharSetInit()
		{
			UseTenKeyFormat = true;
			ShiftKeySupported = false;
			mShiftIndex = 0;

			mCharSetsRow1 = new List<IEnumerable<char>>
			{
				"789".ToCharArray(),
			};
			mCharSetsRow2 = new List<IEnumerable<char>>
			{
				"456".ToCharArray(),
			};
			mCharSetsRow3 = new List<IEnumerable<char>>
			{
				"123".ToCharArray(),
			};
			mCharSetsRow4 = new List<IEnumerable<char>>
			{
				"0".ToCharArray(),
			};

			mShiftKeySymbolSet = new List<string>
			{
				string.Empty,
			};
		}

		/// <summary>
		/// Each row holds three lists: index 0 is lowercase, 1 is uppercase, 2 is the alternate
		/// set. The three shift symbols line up with them. At index 0 the symbol is
		/// KeyboardUpperCaseSymbol, the set one press of shift selects.
		/// </summary>
		private void FullKeyboardCharSetInit()
		{
			ShiftKeySupported = true;
			mShiftIndex = 0;

			var row1 = GUIStrings.KeypadRow1;
			mCharSetsRow1 = new List<IEnumerable<char>>
			{
				row1.ToLower().ToCharArray(),
				row1.ToUpper().ToCharArray(),
				GUIStrings.KeypadRow1Alt.ToCharArray(),
			};
			var row2 = GUIStrings.KeypadRow2;
			mCharSetsRow2 = new List<IEnumerable<char>>
			{
				row2.ToLower().ToCharArray(),
				row2.ToUpper().ToCharArray(),
				GUIStrings.KeypadRow2Alt.ToCharArray(),
			};
			var row3 = GUIStrings.KeypadRow3;
			mCharSetsRow3 = new List<IEnumerable<char>>
			{
				row3.ToLower().ToCharArray(),
				row3.ToUpper().ToCharArray(),
				GUIStrings.KeypadRow3Alt.ToCharArray(),
			};
			var row4 = GUIStrings.KeypadRow4;
			mCharSetsRow4 = new List<IEnumerable<char>>
			{
				row4.ToLower().ToCharArray(),
				row4.ToUpper().ToCharArray(),
				GUIStrings.KeypadRow4Alt.ToCharArray(),
			};

			mShiftKeySymbolSet = new List<string>
			{
				GUIStrings.KeyboardUpperCaseSymbol,
				GUIStrings.KeyboardSymbolsSymbol,
				GUIStrings.KeyboardLowerCaseSymbol,
			};
		}

		//List of Current Key Sets respective to the Shift Key Press
		public IEnumerable<char> CharSetRow1Current => mCharSetsRow1?[mShiftIndex];
		/// <summary>
		/// Every row list must have at least as many entries as mShiftKeySymbolSet, since
		/// ShiftCommandExecute wraps the index on that list's count.
		/// </summary>
		public IEnumerable<char> CharSetRow2Current => mCharSetsRow2?[mShiftIndex];
		public IEnumerable<char> CharSetRow3Current => mCharSetsRow3?[mShiftIndex];
		public IEnumerable<char> CharSetRow4Current => mCharSetsRow4?[mShiftIndex];

		//Shift Key Symbol
		public string ShiftKeySymbol => mShiftKeySymbolSet?[mShiftIndex];

		// Char Set Row List
		private List<IEnumerable<char>> mCharSetsRow1;
		private List<IEnumerable<char>> mCharSetsRow2;
		private List<IEnumerable<char>> mCharSetsRow3;
		private List<IEnumerable<char>> mCharSetsRow4;

		// Shift Key Symbol List
		private List<string> mShiftKeySymbolSet;

		// Command Executes
		public ICommand CancelCommand { get; }
		public ICommand AcceptCommand { get; }
		public ICommand ShiftCommand { get; }
		public ICommand ToggleShowHideTextCommand { get; }

		/// <summary>
		/// Exposed for the view only. Nothing in this class truncates Text to this length.
		/// </summary>
		public int MaxLength { get; }

		public bool ShiftKeySupported { get; private set; }

		public bool UseTenKeyFormat { get; private set; }

		/// <summary>
		/// Prompt as presented to the user above the text field, indicating what they should type or validate.
		/// </summary>
		public string UserPrompt { get; }

		public bool SupportsHideText { get; }
		public bool ForceUpperCase { get; }

		private bool mTextIsHidden;
		public bool TextIsHidden
		{
			get
			{
				return mTextIsHidden;
			}
			set
			{
				mTextIsHidden = value;
				OnPropertyChanged(nameof(TextIsHidden));
			}
		}

		private string mText;

		//the filtered text
		public string Text
		{
			get
			{
				return mText;
			}
			// A rejected value leaves mText unchanged, but the change is still announced so the
			// bound field re-reads and shows the kept text. Example: with a digits-only validator,
			// typing "12a" after "12" leaves Text as "12".
			set
			{
				//run the character by character validator or default
				if (mByCharValidator?.Invoke(value) ?? true)
				{
					mText = value;
				}

				// only notify here as validation will happen for mValidator with AcceptCommand
				OnPropertyChanged(nameof(Text));
			}
		}

		#region Commands
		private void CancelCommandExecute()
		{
			Finish(null);
		}

		/// <summary>
		/// Enabled only when the full-text validator accepts the current Text. Without a validator
		/// it is always enabled.
		/// </summary>
		private bool AcceptCommandCanExecute()
		{
			return mValidator?.Invoke(Text) ?? true;
		}

		/// <summary>
		/// When text is hidden, the command parameter must be the PasswordBox holding the entry.
		/// Its password is assigned through the Text setter, so the per-character validator can
		/// still reject it, and the previous Text is then returned.
		/// </summary>
		private void AcceptCommandExecute(object pwBox)
		{
			if (TextIsHidden)
			{
				var pwText = pwBox as PasswordBox;
				Text = pwText.Password;
			}
			Finish(Text);
		}

		private bool ShiftCommandCanExecute()
		{
			return ShiftKeySupported;
		}

		/// <summary>
		/// Cycles through the shift sets. With three symbols the index goes 0, 1, 2 and back to 0.
		/// With the single-symbol layouts it would stay at 0, though the command is disabled there.
		/// </summary>
		private void ShiftCommandExecute()
		{
			mShiftIndex++;
			if (mShiftIndex > mShiftKeySymbolSet.Count - 1)
			{
				mShiftIndex = 0;
			}

			// update (calls OnProperty change)
			OnPropertyChanged(nameof(ShiftKeySymbol));
			// The four row properties depend on mShiftIndex, so each is re-announced to refresh
			// the keys shown.
			OnPropertyChanged(nameof(CharSetRow1Current));
			OnPropertyChanged(nameof(CharSetRow2Current));
			OnPropertyChanged(nameof(CharSetRow3Current));
			OnPropertyChanged(nameof(CharSetRow4Current));
		}

		private bool ToggleShowHideTextCommandCanExecute()
		{
			return SupportsHideText;
		}

		private void ToggleShowHideTextCommandExecute()
		{
			TextIsHidden = !TextIsHidden;
		}

		/// <summary>
		/// Ends closing out the Dialog.
		/// </summary>
		/// <param name="result"></param>
		private void Finish(string result)
		{
			// Runs the finish handling first, then the callback. If OnFinished already passed null
			// for a timed-out or locked finish, mCallback is cleared and this call does nothing.
			OnFinished();
			InvokeCallbackProtected(result);
		}

		/// <summary>
		/// Finishes started outside Finish, such as a timeout or a locked manager, still reach the
		/// caller, who receives null as the result.
		/// </summary>
		protected override void OnFinished()
		{
			//if we are calling OnFinished from a place other than Finish
			//invoke the callback with null
			if (FinishType == OverlayFinishTypes.TimedOut || FinishType == OverlayFinishTypes.UnknownManagerLocked)
			{
				InvokeCallbackProtected(null);
			}

			base.OnFinished();
		}

		private void InvokeCallbackProtected(string result)
		{
			lock (mInvokeCallbackLock)
			{
				//only allow one to run the callback delegate
				if (mCallback != null)
				{
					mCallback(result);
					// Cleared inside the lock after the call, so any later finish path finds no
					// delegate to run.
					mCallback = null;
				}
			}
		}
		#endregion
	}
}
