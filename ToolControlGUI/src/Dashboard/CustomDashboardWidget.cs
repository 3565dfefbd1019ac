/*
 * Describes one widget's placement on a dashboard grid: cell position, size, widget type and
 * config id. It also checks that a set of placements fits the grid limits for a dashboard kind
 * without overlapping. Placements are stored and edited without a live widget;
 * BuildWidgetForDisplay makes a copy whose Widget is built by the factory from the type, location
 * override and config id. Validation checks each widget on its own first, and the overlap check
 * runs only once every widget is in bounds.
 */
using Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Dashboard
{
    [Serializable]
    public class CustomDashboardWidget : NotifyPropertyChangedBase, ILoggable
    {
        private int mX;
        private int mY;
        private int mHeight;
        private int mWidth;
        private DashboardWidgetTypes mWidgetType;
        private AbstractDashboardWidget mWidget;

        /// <summary>
        /// Validate calls this, so an unsupported customization type raises an exception instead of
        /// producing a validation error.
        /// </summary>
        public static int MaxDashboardWidth(CustomizationTypes type)
        {
            // When this changes need to update ownerSettingsCustomView as well
            switch (type)
            {
                case CustomizationTypes.AdminDashboard:
                case CustomizationTypes.ToolCribDashboard:
                    return 16;

                case CustomizationTypes.PortalDashboard:
                    return 8;

                case CustomizationTypes.ToolDisplay:
                    throw new NotSupportedException(type.ToString());

                default:
                    throw new NotImplementedException(type.ToString());
            }
        }

        /// <summary>
        /// Heights mirror the widths: admin and tool crib dashboards are wide (16 x 8) while the
        /// portal is tall (8 x 16).
        /// </summary>
        public static int MaxDashboardHeight(CustomizationTypes type)
        {
            // When this changes need to update ownerSettingsCustomView as well
            switch (type)
            {
                case CustomizationTypes.AdminDashboard:
                case CustomizationTypes.ToolCribDashboard:
                    return 8;

                case CustomizationTypes.PortalDashboard:
                    return 16;

                case CustomizationTypes.ToolDisplay:
                    throw new NotSupportedException(type.ToString());

                default:
                    throw new NotImplementedException(type.ToString());
            }
        }

        public int X
        {
            get => mX;
            set { mX = value; OnPropertyChanged(nameof(X)); }
        }

        public int Y
        {
            get => mY; 
            set { mY = value; OnPropertyChanged(nameof(Y)); }
        }

        public int Height
        {
            get => mHeight; 
            set { mHeight = value; OnPropertyChanged(nameof(Height)); }
        }

        public int Width
        {
            get => mWidth;
            set { mWidth = value; OnPropertyChanged(nameof(Width)); }
        }

        public DashboardWidgetTypes WidgetType
        {
            get => mWidgetType;
            set
            {
                mWidgetType = value;
                OnPropertyChanged(nameof(WidgetType));
            }
        }

        /// <summary>
        /// Could be unset (zero) if the widget type doesn't require or support it
        /// </summary>
        public int ConfigId { get; set; }

        // this only exists for a copy when we save to the database
        // the actual field serialization is handled in SystemSettingWidgetData
        [JsonIgnore]
        public AbstractDashboardWidget Widget
        {
            get => mWidget;
            set { mWidget = value; OnPropertyChanged(nameof(Widget)); }
        }

        /// <summary>
        /// Only X and Y go through their setters here, so construction raises change notifications
        /// for those two alone.
        /// </summary>
        public CustomDashboardWidget(DashboardWidgetTypes widgetType, int x, int y, int width, int height, int configId = 0)
        {
            X = x;
            Y = y;
            mHeight = height;
            mWidth = width;
            mWidgetType = widgetType;
            ConfigId = configId;
        }

        /// <summary>
        /// The copy gets a freshly built live widget while this instance keeps none, so each call
        /// creates a new widget that the caller owns and disposes.
        /// </summary>
        public CustomDashboardWidget BuildWidgetForDisplay(IDisplayManagerInfo info, int? currentLocationIdOverride)
        {
            return new CustomDashboardWidget(WidgetType, X, Y, Width, Height, ConfigId)
            {
                Widget = DashboardWidgetFactory.CustomWidgetFactory(mWidgetType, info, currentLocationIdOverride, ConfigId)
            };
        }

        // For deserializers
        private CustomDashboardWidget()
        {
        }

        public string LogInfo()
        {
            return $"{nameof(WidgetType)} = {WidgetType}; @ ({X}, {Y}) Size = {Width} x {Height};";
        }

        /// <summary>
        /// Cells are zero-based and the right edge is X + Width. On an admin dashboard (16 wide), X
        /// = 14 with Width = 3 reaches 17 and fails, while Width = 2 reaches exactly 16 and passes.
        /// Enum.IsDefined catches any numeric type value that matches no member.
        /// </summary>
        public List<ValidationError> Validate(CustomizationTypes customType)
        {
            var errors = new List<ValidationError>();

            if (X < 0 || Y < 0 || Width < 1 || X + Width > MaxDashboardWidth(customType) || Height < 1 || Y + Height > MaxDashboardHeight(customType))
            {
                errors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, $"{X}, {Y} <{Width} x {Height}>", "out of bounds"));
            }

            if (!Enum.IsDefined(typeof(DashboardWidgetTypes), mWidgetType))
            {
                errors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, mWidgetType.ToString(), nameof(DashboardWidgetTypes)));
            }

            return errors;
        }

        /// <summary>
        /// A null list becomes a blank-field error. Bounds errors return early, so overlaps among
        /// out-of-range widgets are never reported.
        /// </summary>
        public static List<ValidationError> Validate(List<CustomDashboardWidget> allDashboardWidgets, CustomizationTypes customType)
        {
            var errors = new List<ValidationError>();

            if (allDashboardWidgets == null)
            {
                errors.Add(new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.GeneralMember, customType.ToString(), null));
                return errors;
            }

            foreach (var dashboardWidget in allDashboardWidgets)
            {
                errors.AddRange(dashboardWidget.Validate(customType));
            }

            if (errors.Count > 0)
            {
                return errors;
            }

            // Each widget is checked against every later one. The break stops at the first overlap
            // for a given i, so three mutually overlapping widgets yield two errors, not three.
            for (int i = 0; i < allDashboardWidgets.Count; i++)
            {
                for (int j = i + 1; j < allDashboardWidgets.Count; j++)
                {
                    if (allDashboardWidgets[i].Overlap(allDashboardWidgets[j]))
                    {
                        errors.Add(new ValidationError(-1, ValidationErrorTypes.NotUnique, FieldTypes.GeneralMember, customType.ToString(), "overlap"));
                        break;
                    }
                }
            }

            return errors;
        }

        /// <summary>
        /// End cells are inclusive, so widgets that only touch edges don't overlap. For example, A
        /// at X = 0 with Width = 2 ends at column 1, and B at X = 2 starts past it. The test is
        /// symmetric, so the order of the pair doesn't matter.
        /// </summary>
        public bool Overlap(CustomDashboardWidget other)
        {
            var xEnd = X + Width - 1;
            var yEnd = Y + Height - 1;

            var otherEndx = other.X + other.Width - 1;
            var otherEndy = other.Y + other.Height - 1;

            return otherEndx >= X && other.X <= xEnd && otherEndy >= Y && !(other.Y > yEnd);
        }
    }
}
