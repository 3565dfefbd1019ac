/*
 * Lets the user pick a toolbox drawer layout as a list of drawer heights in slots, choosing one of
 * two fixed layouts or building a custom one, and hands the result back through a callback.
 * Assigning SelectedConfigurationOption rebuilds DrawerSlotHeights. Each change to that list or to
 * TotalNumSlots is followed by UpdateStatus, which derives the free space and validity that gate
 * the add, remove and finish commands. The total height can be changed through a nested
 * ToolboxHeightSelectorVM overlay.
 */
namespace ToolControlDevice.Hardware.Toolbox.Configuration
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Windows.Input;
	using Common;
	using ToolControlGUI;
	using ToolControlGUI.Shared;
	using ToolControlSystem;

	public class DrawerConfigurationSelectorVM : AbstractStandardDeviceOverlayVM
	{
		/// <summary>
		/// Both fixed layouts fill exactly this many slots: 2+1+1+1+2+2+2+3 and 2+1+1+2+2+2+4 each
		/// sum to 14. It is also the only total that the status text reports as standard height.
		/// </summary>
		private const int STANDARD_SLOT_TOTAL_HEIGHT = 14;
		/// <summary>
		/// Upper bound handed to the height overlay; since it equals the standard total, the
		/// overlay cannot raise the height above 14.
		/// </summary>
		private const int MAXIMUM_SLOT_TOTAL_HEIGHT = 14;

		public DrawerConfigurationSelectorVM(
			IEnumerable<int> currentDrawerConfigSlotHeights,
			Action<IEnumerable<int>> callback,
			IDisplayManagerInfo info)
			: base("*Select drawer configuration", info)
		{
			// With no current layout nothing is selected and the list stays empty, so IsValidSet
			// is false until the user picks an option.
			if (currentDrawerConfigSlotHeights == null)
			{
				TotalNumSlots = STANDARD_SLOT_TOTAL_HEIGHT;
				SelectedConfigurationOption = null;
			}
			else
			{
				// Assigning the option runs UpdateSelectedConfigurationOption through the setter,
				// which fills the list and sets the total to 14; a layout matches only when both
				// heights and order are equal.
				if (currentDrawerConfigSlotHeights.SequenceEqual(Standard8ConfigurationHeights))
				{
					SelectedConfigurationOption = DrawerConfigurationOptions.Standard8Drawer;
				}
				else if (currentDrawerConfigSlotHeights.SequenceEqual(Standard7ConfigurationHeights))
				{
					SelectedConfigurationOption = DrawerConfigurationOptions.Standard7Drawer;
				}
				else
				{
					// Selecting Custom clears the list first, so the current heights are copied in
					// afterwards. The total then becomes their sum, leaving no free space: heights
					// 3,4,4 give a total of 11, shown as a custom height.
					SelectedConfigurationOption = DrawerConfigurationOptions.Custom;

					// self is a quick way to populate the ui
					foreach (var height in currentDrawerConfigSlotHeights)
					{
						DrawerSlotHeights.Add(height);
					}

					// only works because number of slots cannot be more than 14.
					TotalNumSlots = DrawerSlotHeights.Sum();
				}
			}

			mCallback = callback;

			// The command parameter is cast to int, so the binding must supply an inch height as
			// an int, such as a value from CustomDrawerHeights.
			AddDrawerCommand = new SimpleCommand
			{
				CanExecuteDelegate = x => this.AddDrawerCommandCanExecute((int)x),
				ExecuteDelegate = x => this.AddDrawerCommandExecute((int)x)
			};
			RemoveLastDrawerCommand = new SimpleCommand
			{
				CanExecuteDelegate = x => this.RemoveLastDrawerCanExecute(),
				ExecuteDelegate = x => this.RemoveLastDrawerExecute()
			};
			CustomizeHeightCommand = new SimpleCommand
			{
				CanExecuteDelegate = x => true,
				ExecuteDelegate = x => this.CustomizeHeightCommandExecute()
			};

			// Recomputes the derived values once both the total and the list are set; in the
			// custom case the call made from the option setter runs before the total is assigned.
			UpdateStatus();
		}

		private int mTotalNumSlots;
		public int TotalNumSlots
		{
			get
			{
				return mTotalNumSlots;
			}

			private set
			{
				mTotalNumSlots = value;
				OnPropertyChanged("TotalNumSlots"); // have to fire.  not even passing in a value
				// Keeps the status text in step with the total on every assignment.
				TotalNumSlotsString = FormatTotalNumSlotsStatusString();
			}
		}

		private string FormatTotalNumSlotsStatusString()
		{
			if (mTotalNumSlots == STANDARD_SLOT_TOTAL_HEIGHT)
			{
				return "*Standard height";
			}
			else
			{
				return string.Format("*Custom height {0}", TotalNumSlots);
			}
		}

		private string mTotalNumSlotsString;
		public string TotalNumSlotsString
		{
			get
			{
				return mTotalNumSlotsString;
			}

			set
			{
				mTotalNumSlotsString = value;
				OnPropertyChanged("TotalNumSlotsString");

			}
		}


		private int mNumDrawers;
		public int NumDrawers
		{
			get
			{
				return mNumDrawers;
			}

			private set
			{
				mNumDrawers = value;
				OnPropertyChanged("NumDrawers");
			}
		}

		private bool mIsCustomConfiguration;
		public bool IsCustomConfiguration
		{
			get
			{
				return mIsCustomConfiguration;
			}

			private set
			{
				mIsCustomConfiguration = value;
				OnPropertyChanged("IsCustomConfiguration");
			}
		}

		/// <summary>
		/// Inch heights offered for custom drawers; AddDrawerCommand halves them, so they map to 1
		/// to 6 slots.
		/// </summary>
		public IEnumerable<int> CustomDrawerHeights { get; } = new List<int> { 2, 4, 6, 8, 10, 12 };

		private DrawerConfigurationOptions? mSelectedConfigurationOption;
		public DrawerConfigurationOptions? SelectedConfigurationOption
		{
			get
			{
				return mSelectedConfigurationOption;
			}

			set
			{
				mSelectedConfigurationOption = value;
				OnPropertyChanged("SelectedConfigurationOption");
				if (value.HasValue)
				{
					UpdateSelectedConfigurationOption(value.Value);
				}
			}
		}

		private readonly List<int> Standard8ConfigurationHeights = new List<int> { 2, 1, 1, 1, 2, 2, 2, 3 };
		private readonly List<int> Standard7ConfigurationHeights = new List<int> { 2, 1, 1, 2, 2, 2, 4 };

		private void UpdateSelectedConfigurationOption(DrawerConfigurationOptions option)
		{
			// The add and remove commands are enabled only while Custom is selected.
			IsCustomConfiguration = option == DrawerConfigurationOptions.Custom;
			switch (option)
			{
				case DrawerConfigurationOptions.Standard8Drawer:
					DrawerSlotHeights.Clear();
					TotalNumSlots = STANDARD_SLOT_TOTAL_HEIGHT;
					foreach (var x in Standard8ConfigurationHeights)
					{
						DrawerSlotHeights.Add(x);
					}
					break;
				case DrawerConfigurationOptions.Standard7Drawer:
					DrawerSlotHeights.Clear();
					TotalNumSlots = STANDARD_SLOT_TOTAL_HEIGHT;
					foreach (var x in Standard7ConfigurationHeights)
					{
						DrawerSlotHeights.Add(x);
					}
					break;
				case DrawerConfigurationOptions.Custom:
					// we allow or not allow this call from the GUI.
					DrawerSlotHeights.Clear();
					break;
				default:
					throw new NotImplementedException(string.Format("DrawerConfigurationOptions {0} notimplemented", option));
			}

			UpdateStatus();
		}

		private bool mIsValidSet;
		public bool IsValidSet
		{
			get
			{
				return mIsValidSet;
			}

			private set
			{
				mIsValidSet = value;
				OnPropertyChanged("IsValidSet");
			}
		}

		private int mAvailableSlotSpace;
		public int AvailableSlotSpace
		{
			get
			{
				return mAvailableSlotSpace;
			}

			private set
			{
				mAvailableSlotSpace = value;
				OnPropertyChanged("AvailableSlotSpace");
			}
		}

		public ObservableCollection<int> DrawerSlotHeights { get; } = new ObservableCollection<int>();

		public ICommand AddDrawerCommand { get; }

		public ICommand RemoveLastDrawerCommand { get; }

		public ICommand SetTotalSlotHeightCommand { get; }

		public ICommand CustomizeHeightCommand { get; }

		/// <summary>
		/// A set is valid only when the drawers fill the total exactly and there is at least one
		/// drawer; a total of 14 with heights 2,4,4 leaves 4 free and is invalid.
		/// </summary>
		private void UpdateStatus()
		{
			NumDrawers = DrawerSlotHeights.Count();
			AvailableSlotSpace = TotalNumSlots - DrawerSlotHeights.Sum();
			IsValidSet = AvailableSlotSpace == 0 && NumDrawers > 0;
		}

		public bool AddDrawerCommandCanExecute(int inchHeight)
		{
			// Integer division turns inches into slots: 6 gives 3 slots, and an odd value such as
			// 5 gives 2.
			int slotHeight = inchHeight / 2;
			if (NumDrawers == 0 && slotHeight == 1)
			{
				// needed to support exiting firmware check back to 1 drawer.  This should be configuration on the C# side to
				// support old firmware.
				return false;
			}

			// A drawer is accepted only if its slots fit the free space: with 4 free slots, 8
			// inches is accepted but 10 is not.
			return slotHeight <= AvailableSlotSpace && SelectedConfigurationOption == DrawerConfigurationOptions.Custom;
		}

		public void AddDrawerCommandExecute(int inchHeight)
		{
			int slotHeight = inchHeight / 2;
			DrawerSlotHeights.Add(slotHeight);
			UpdateStatus();
		}

		public bool RemoveLastDrawerCanExecute()
		{
			return NumDrawers > 0 && SelectedConfigurationOption == DrawerConfigurationOptions.Custom;
		}

		public void RemoveLastDrawerExecute()
		{
			// RemoveLastDrawerCanExecute requires at least one drawer, so the list is not empty
			// when this runs through the command.
			DrawerSlotHeights.RemoveAt(DrawerSlotHeights.Count - 1);
			UpdateStatus();
		}

		private Action<IEnumerable<int>> mCallback;

		protected override bool FinishCommandCanExecute()
		{
			return IsValidSet;
		}

		/// <summary>
		/// Cancelling closes the overlay and reports null, which the caller can tell apart from a
		/// layout.
		/// </summary>
		protected override void CancelCommandExecute()
		{
			Log.Write("User input");
			OnFinished();

			if (mCallback != null)
			{
				mCallback(null);
			}
		}

		/// <summary>
		/// Finish is enabled only for a valid set. The callback receives a separate List built from
		/// DrawerSlotHeights, not the observable collection itself.
		/// </summary>
		protected override void FinishCommandExecute()
		{
			Log.Write("User input");
			OnFinished();

			if (mCallback != null)
			{
				// convert to a copy
				mCallback(DrawerSlotHeights.ToList());
			}
		}

		public void CustomizeHeightCommandExecute()
		{
			Log.Write("User input");
			// Opens the height overlay at the current total; its result, or null on cancel, comes
			// back to OnCustomizeHeightChanged.
			Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(new ToolboxHeightSelectorVM(
					TotalNumSlots,
					STANDARD_SLOT_TOTAL_HEIGHT,
					MAXIMUM_SLOT_TOTAL_HEIGHT,
					OnCustomizeHeightChanged,
					Info));
		}

		/// <summary>
		/// A null height means the overlay was cancelled, and nothing changes.
		/// </summary>
		private void OnCustomizeHeightChanged(int? newSlotHeight)
		{
			if (newSlotHeight != null)
			{
				Log.Write(string.Format("TotalSlotHeight changed to {0}", newSlotHeight.Value));
				TotalNumSlots = newSlotHeight.Value;

				// if we reset the height to a height that causes the existing drawers to overflow, remove all drawers.
				if (DrawerSlotHeights.Sum() > TotalNumSlots)
				{
					// For example, drawers summing 14 with a new total of 12 empty the list, so
					// UpdateStatus reports 12 free slots and the set becomes invalid.
					DrawerSlotHeights.Clear();
				}

				UpdateStatus();
			}
			else
			{
				Log.Write("Customize height cancelled");
			}
		}
	}
}
