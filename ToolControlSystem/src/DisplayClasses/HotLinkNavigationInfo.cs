using System;
using System.ComponentModel;
using System.Globalization;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.DisplayClasses
{
    public class HotLinkNavigationInfo : ILoggable, IScreenObject, I_IdObject
    {
        #region Construction

        /// <summary>
        /// This can be a standard Id used for the Action found on the main menus.
        /// Or it can be any other Id used for the Hot Link menu.
        /// In particular, drawer Ids were changed to drawer number plus location Id.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="type"></param>
        /// <param name="itemName"></param>
        /// <param name="additionalId">This is for a secondary Id like sub rack Id.</param>
        public HotLinkNavigationInfo(int id, HotLinkTargetTypes type, string itemName, int additionalId = -1)
        {
            Id = id;
            Type = type;
            DisplayName = itemName;
            AdditionalId = additionalId;
        }

        /// <summary>
        /// Type is fixed to HistoryTabForensics here, and AdditionalId and ThirdId stay at 0 rather
        /// than the -1 default of the general constructor.
        /// </summary>
        public HotLinkNavigationInfo(int id, EventLogDataTypes forensicsType, string itemName)
        {
            Id = id;
            Type = HotLinkTargetTypes.HistoryTabForensics;
            ForensicsType = forensicsType;
            // The enum's TypeConverter gives the display text in the current UI culture, so the
            // "(name) " prefix on DisplayName changes with the UI language.
            string forensicsTypeName = TypeDescriptor.GetConverter(typeof(EventLogDataTypes))
                .ConvertToString(null, CultureInfo.CurrentUICulture, forensicsType);
            DisplayName = "(" + forensicsTypeName + ") " + itemName;
        }

        /// <summary>
        /// Builds on the forensics constructor, so Type is always HistoryTabForensics,
        /// ForensicsType is Tools and the display name is prefixed "(Tools) ", or its localized
        /// text; the location, drawer and device type are then added on top.
        /// </summary>
        public HotLinkNavigationInfo(int toolId, int locationId, int drawer, LocationTypes deviceLocationType, string itemName)
            : this(toolId, EventLogDataTypes.Tools, itemName)
        {
            AdditionalId = locationId;
            DeviceLocationType = deviceLocationType;
            ThirdId = drawer;
        }

        #endregion

        #region Fields / Properties

        public int Id { get; }
        public HotLinkTargetTypes Type { get; }
        public string DisplayName { get; }

        public EventLogDataTypes ForensicsType { get; }
        public int AdditionalId { get; }
        public int ThirdId { get; }
        public LocationTypes DeviceLocationType { get; }

        #endregion

        #region ILoggable Members

        public string LogInfo()
        {
            // DeviceLocationType and DisplayName are left out of the log line.
            return string.Format("{0}: {1} {2}: {3} {4}: {5} {6}: {7} {8}: {9}", "Type", Type, "Id", Id, "ForensicsType", ForensicsType, "AdditionalId",
                AdditionalId, "ThirdId", ThirdId);
        }

        #endregion
    }
}
