/*
 * Builds the entries of a hot-link menu and the command that each entry carries. An entry is made
 * in one of three ways: as a navigation link, whose HotLinkNavigationInfo depends on the target
 * type and the forensics type; as a submenu holding child entries; or as a mass-edit action over a
 * list of MassEditTarget records. HotLinkCommandData wraps either the navigation info or a
 * HotLinkEditInfo, and never both. None of these types can be changed after construction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using ToolControlSystem.Enums;

namespace ToolControlSystem.DisplayClasses
{
	public class HotLinkMenuItemVM
	{
		public string DisplayText { get; }
		public HotLinkNavigationInfo Target { get; }
		public HotLinkCommandData CommandData { get; } 
		public bool IsEnabled { get; }
		public List<HotLinkMenuItemVM> SubMenuItems { get; }

		// add target option
		public HotLinkMenuItemVM(
			string destinationObjectName,
			HotLinkTargetTypes type,
			int targetId,
			bool isEnabled,
			EventLogDataTypes forensicsType = EventLogDataTypes.Empty, 
			int additionalId = -1,
			LocationTypes deviceLocationType = LocationTypes.OrgLocation,
			int drawer = -1
		)
		{
			// Forensics history targets use different HotLinkNavigationInfo overloads. Tools
			// forensics passes additionalId, drawer and location type, and other forensics types
			// pass forensicsType. Every other target type passes type and additionalId instead.
			if (type == HotLinkTargetTypes.HistoryTabForensics)
			{
				if (forensicsType == EventLogDataTypes.Tools)
				{
					Target = new HotLinkNavigationInfo(targetId, additionalId, drawer, deviceLocationType, destinationObjectName);
				}
				else
				{
					Target = new HotLinkNavigationInfo(targetId, forensicsType, destinationObjectName);
				}
				
			}
			else
			{
				Target = new HotLinkNavigationInfo(targetId, type, destinationObjectName, additionalId);
			}
			CommandData = new HotLinkCommandData(Target);

			IsEnabled = isEnabled;

			var typeDescriptorHelper = System.ComponentModel.TypeDescriptor.GetConverter(typeof(HotLinkTargetTypes));
			// The label comes from whatever TypeConverter is registered for HotLinkTargetTypes,
			// using the current UI culture.
			var localizedType = typeDescriptorHelper.ConvertToString(default(System.ComponentModel.ITypeDescriptorContext), CultureInfo.CurrentUICulture, type);
			string showdestination = String.IsNullOrEmpty(destinationObjectName) ? string.Empty : "(" + destinationObjectName + ") ";
			// With label L, destination A and a disabled item, the text is "L (A)  🔒", with two
			// spaces before the lock. An enabled item with no destination gives "L " with a
			// trailing space.
			DisplayText = localizedType + " " + showdestination + (isEnabled? string.Empty : " 🔒");
		}

		// submenu option
		public HotLinkMenuItemVM(string displayText, List<HotLinkMenuItemVM> subMenu)
		{
			DisplayText = displayText;
			// Submenu entries are always enabled, have no Target and carry no command of their
			// own.
			IsEnabled = true;
			SubMenuItems = subMenu;
			CommandData = null;
		}

		// add targets option
		public HotLinkMenuItemVM(string displayText, HotLinkMenuGroupTypes operationType, int operationSubType, List<MassEditTarget> editTargets, bool isEnabled = true)
		{
			DisplayText = displayText;
			IsEnabled = isEnabled;
			// Mass-edit entries leave Target and SubMenuItems null.
			CommandData = new HotLinkCommandData(new HotLinkEditInfo(operationType, operationSubType, editTargets));
		}
	}

	/// <summary>
	/// Each constructor sets exactly one of the two operations and leaves the other null.
	/// </summary>
	public class HotLinkCommandData
	{
		public HotLinkEditInfo EditOperation { get; }
		public HotLinkNavigationInfo NavigationOperation { get; }

		public HotLinkCommandData(HotLinkEditInfo editTarget) 
		{
			EditOperation = editTarget;
		}

		public HotLinkCommandData(HotLinkNavigationInfo navigationTarget)
		{
			NavigationOperation = navigationTarget;
		}
	}

	public class HotLinkEditInfo
	{
		public HotLinkMenuGroupTypes EditType { get; }
		 public int EditId { get; }
		 public List<MassEditTarget> EditTargets { get; }
		
		public HotLinkEditInfo(HotLinkMenuGroupTypes editType, int editId, List<MassEditTarget> editTargets)
		{
			EditType = editType;
			EditId = editId;
			EditTargets = editTargets;
		}
	}

	public class MassEditTarget
	{
		public int Id { get; }
		public int HomeLocationId { get; }
		public int SubId { get; }

		public MassEditTarget(int id, int homeLocationId, int subId)
		{
			Id = id;
			HomeLocationId = homeLocationId;
			SubId = subId;
		}
	}

	public class PersonalToolMassEditTarget : MassEditTarget
	{
		public PersonalToolMassEditTarget(int id, int homeLocationId, int subId) : base(id, homeLocationId, subId) { }

	}
}
