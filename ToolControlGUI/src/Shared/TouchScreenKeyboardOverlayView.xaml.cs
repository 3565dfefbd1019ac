/*
 * Code-behind for an on-screen keyboard that feeds button presses to the focused element as
 * synthesized text input or key-down events. On load it shows either the TextBox or the
 * PasswordBox, depending on the view model's SupportsHideText, focuses it and places the caret at
 * the end. The show/hide toggle copies the text between the two boxes and swaps which one is
 * visible. Mouse and key previews reset the overlay's inactivity timer.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ToolControlGUI.Shared
{
	/// <summary>
	/// Interaction logic for TouchScreenKeyboardOverlayView.xaml
	/// </summary>
	public partial class TouchScreenKeyboardOverlayView
	{
		public TouchScreenKeyboardOverlayView()
		{
			InitializeComponent();
		}

		private void OnCharButtonClick(object sender, RoutedEventArgs e)
		{
			// The button Content must be a boxed char; string content would throw on the unboxing
			// cast.
			var newChar = (char)(sender as Button).Content;
			SendCharKey(newChar);
		}

		private void OnBackspaceClick(object sender, RoutedEventArgs e)
		{
			SendSpecialKey(Key.Back);
		}

		private void OnReturnClick(object sender, RoutedEventArgs e)
		{
			SendSpecialKey(Key.Return);
		}

		private void OnClearClick(object sender, RoutedEventArgs e)
		{
			// Clears both boxes so the hidden one keeps no stale text for the next toggle.
			UserTextEntryBox.Clear();
			UserPasswordBox.Clear();
		}

		private void OnSpaceClick(object sender, RoutedEventArgs e)
		{
			SendCharKey(' ');
		}

		private void SendSpecialKey(Key sendKey)
		{
			// Passed through InputManager, so the focused element handles it as a real KeyDown;
			// for example, Back deletes the character before the caret.
			var evt = new KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, sendKey)
			{
				RoutedEvent = Keyboard.KeyDownEvent
			};

			InputManager.Current.ProcessInput(evt);
		}

		private void SendCharKey(char newChar)
		{
			// Text goes to whichever element has keyboard focus; with no focused element,
			// RaiseEvent throws a NullReferenceException.
			var target = Keyboard.FocusedElement;
			var compositionArgs = new TextCompositionEventArgs(InputManager.Current.PrimaryKeyboardDevice, new TextComposition(InputManager.Current, target, newChar.ToString()))
			{
				RoutedEvent = TextCompositionManager.TextInputEvent
			};
			// Raising TextInput directly makes the target insert the string as if it had been
			// typed.
			target.RaiseEvent(compositionArgs);
		}

		private void OnUserControlLoaded(object sender, RoutedEventArgs e)
		{
			var vm = (TouchScreenKeyboardOverlayVM)DataContext;
			if (vm.SupportsHideText)
			{
				UserTextEntryBox.Visibility = Visibility.Hidden;
				UserPasswordBox.Visibility = Visibility.Visible;
				Keyboard.Focus(UserPasswordBox);
				UserPasswordBox.Password = vm.Text;

				//Do this to keep the cursor at the last character after changing the text in the PasswordBox
				const string SelectionMethod = "Select";
				// Select is non-public on PasswordBox, so it is reached through reflection; the
				// arguments give a start equal to the text box's length and an empty selection,
				// which puts the caret at that index.
				var selectMethod = UserPasswordBox.GetType().GetMethod(SelectionMethod, BindingFlags.NonPublic | BindingFlags.Instance);
				// ReSharper disable once PossibleNullReferenceException
				selectMethod.Invoke(UserPasswordBox, new object[] { UserTextEntryBox.Text.Length, 0 });

			}
			else
			{
				UserPasswordBox.Visibility = Visibility.Hidden;
				UserTextEntryBox.Visibility = Visibility.Visible;
				Keyboard.Focus(UserTextEntryBox);
				UserTextEntryBox.CaretIndex = UserTextEntryBox.Text.Length;
			}

			// Only the TextBox gets upper casing, because PasswordBox has no CharacterCasing
			// property.
			if (vm.ForceUpperCase)
				UserTextEntryBox.CharacterCasing = CharacterCasing.Upper;
		}

		private void OnShowHideToggleClick(object sender, RoutedEventArgs e)
		{
			if (UserPasswordBox.Visibility == Visibility.Visible)
			{
				UserPasswordBox.Visibility = Visibility.Hidden;
				// The password is copied before the text box is shown, so it appears with the
				// current text.
				UserTextEntryBox.Text = UserPasswordBox.Password;
				UserTextEntryBox.Visibility = Visibility.Visible;
				Keyboard.Focus(UserTextEntryBox);
				UserTextEntryBox.CaretIndex = UserTextEntryBox.Text.Length;
			}
			else
			{
				UserTextEntryBox.Visibility = Visibility.Hidden;
				// The text is copied before the password box is shown; the reflected Select below
				// then puts the caret after the last character, since both boxes now hold the same
				// text.
				UserPasswordBox.Password = UserTextEntryBox.Text;
				UserPasswordBox.Visibility = Visibility.Visible;
				Keyboard.Focus(UserPasswordBox);

				//Do this to keep the cursor at the last character after changing the text in the PasswordBox
				const string SelectionMethod = "Select";
				var selectMethod = UserPasswordBox.GetType().GetMethod(SelectionMethod, BindingFlags.NonPublic | BindingFlags.Instance);
				// ReSharper disable once PossibleNullReferenceException
				selectMethod.Invoke(UserPasswordBox, new object[] {UserTextEntryBox.Text.Length, 0});
			}
		}

		/// <summary>
		/// Preview events fire before child controls handle input, so any touch resets the timer;
		/// the DataContext must be an AbstractOverlayVM.
		/// </summary>
		private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			(DataContext as AbstractOverlayVM).ResetInactivityTimerCommand.Execute(null);
		}

		/// <summary>
		/// Any key press in the text box also keeps the overlay from timing out.
		/// </summary>
		private void OnPreviewTextKeyDown(object sender, KeyEventArgs e)
		{
			(DataContext as AbstractOverlayVM).ResetInactivityTimerCommand.Execute(null);
		}
	}
}
