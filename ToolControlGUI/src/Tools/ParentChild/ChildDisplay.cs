/*
 * Presents one child entry of a parent tool as a tool display. An entry combines a master tool, an
 * optional assigned tool, a generic location, minimum and reload quantities and a condition. When
 * a tool is assigned, most members delegate to it or to its ToolInfo. When none is assigned, they
 * fall back to null, false, zero or empty results. The constructor looks up the home location path
 * once through the supplied connection. SetAssignedTool can later swap the tool and its ToolInfo.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Update;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.ParentChild {
    public class ChildDisplay : AbstractToolDisplay, IHotLinkListProvider {
        /// <summary>
        /// Supplies the user-defined field titles. The same cache's format strings are passed to
        /// the base constructor.
        /// </summary>
        private readonly ToolDisplayCache mInfoCache;

        #region Properties
        private decimal mMinQuantity;
        public decimal MinQuantity {
            get {
                return mMinQuantity;
            }
            set {
                if (mMinQuantity != value) {
                    mMinQuantity = value;
                    OnPropertyChanged("MinQuantity");
                }
            }
        }

        private decimal? mReloadQuantity;
        public decimal? ReloadQuantity {
            get {
                return mReloadQuantity;
            }
            set {
                if (mReloadQuantity != value) {
                    mReloadQuantity = value;
                    OnPropertyChanged("ReloadQuantity");
                }
            }
        }

        private ChildConditions mCondition;
        public ChildConditions Condition {
            get {
                return mCondition;
            }
            set {
                if (mCondition != value) {
                    mCondition = value;
                    OnPropertyChanged("Condition");
                    // Keeps ConditionViewCondition in step with Condition. It runs only when the
                    // value actually changes.
                    UpdateConditionViewCondition();
                }
            }
        }

        private string mHomeLocationPath;
        public string HomeLocationPath {
            get {
                return mHomeLocationPath;
            }
            set {
                if (mHomeLocationPath != value) {
                    mHomeLocationPath = value;
                    OnPropertyChanged("HomeLocationPath");
                }
            }
        }

        private WcfLocationGeneric mLocationGeneric;
        public WcfLocationGeneric LocationGeneric {
            get {
                return mLocationGeneric;
            }
            // Unlike the public setters above, this one raises PropertyChanged even when the value
            // is unchanged.
            private set {
                mLocationGeneric = value;
                OnPropertyChanged("LocationGeneric");
            }
        }

        private ToolDisplay mAssignedToolDisplay;
        public ToolDisplay AssignedToolDisplay {
            get {
                return mAssignedToolDisplay;
            }
            private set {
                mAssignedToolDisplay = value;
                OnPropertyChanged("AssignedToolDisplay");
            }
        }
        #endregion

        public ChildDisplay (DbConnection dbConnection, WcfMasterTool masterTool, ToolDisplay assignedTool, WcfLocationGeneric locationGeneric, decimal minQuantity, decimal? reloadQuantity, ChildConditions condition, ToolDisplayCache infoCache) 
            : base(infoCache.PrimaryStringFormat, infoCache.DetailsStringFormat) {
            MasterTool = masterTool;

            AssignedToolDisplay = assignedTool;
            // ToolInfo mirrors the assigned tool and stays null for an empty child. Many members
            // below test it to decide between real data and fallbacks.
            ToolInfo = assignedTool?.ToolInfo;

            // The path is only resolved when a tool is assigned, otherwise HomeLocationPath stays
            // null. The lookup uses the caller's connection, which must therefore already be open.
            if (assignedTool != null)
                HomeLocationPath = new LocationTreeDb(dbConnection).GetLocationPath(assignedTool.ToolInfo.HomeLocationID, assignedTool.ToolInfo.DeviceLocationID);

            LocationGeneric = locationGeneric;
            // Writing the fields directly avoids raising PropertyChanged during construction.
            // Condition goes through its setter so that ConditionViewCondition gets initialised.
            mMinQuantity = minQuantity;
            mReloadQuantity = reloadQuantity;
            Condition = condition;
            mInfoCache = infoCache;
        }

        /// <summary>
        /// This replaces the tool and its ToolInfo. HomeLocationPath keeps the value computed in
        /// the constructor.
        /// </summary>
        public void SetAssignedTool (ToolDisplay assignedTool) {
            AssignedToolDisplay = assignedTool;
            ToolInfo = assignedTool?.ToolInfo;
        }

        public override string UserDefinedFieldTitle01 {
            get {
                // Titles appear only for an assigned tool. An empty child returns null here and in
                // the next property.
                return ToolInfo != null ? mInfoCache.UserDefinedFieldTitle01 : null;
            }
        }

        public override string UserDefinedFieldTitle02 {
            get {
                return ToolInfo != null ? mInfoCache.UserDefinedFieldTitle02 : null;
            }
        }

        public override bool IsIssuedForEmployee (int? employeeId = null) {
            // An empty child is never issued. Otherwise the employee filter is passed through to
            // the assigned tool unchanged.
            return AssignedToolDisplay != null && AssignedToolDisplay.IsIssuedForEmployee(employeeId);
        }

        public override ReadOnlyObservableCollection<ToolStatusDisplay> ToolStatusesCollection {
            get {
                // Without an assigned tool, each read returns a new empty collection. The setter
                // is intentionally empty because the value always comes from the assigned tool.
                return AssignedToolDisplay?.ToolStatusesCollection ?? new ReadOnlyObservableCollection<ToolStatusDisplay>(new ObservableCollectionRange<ToolStatusDisplay>());
            }
            protected set {
            }
        }

        public List<HotLinkOption> GetHotLinkOptions (bool isSingleSelection) {
            var result = new List<HotLinkOption>();
            // With no tool there is nothing to link to, so an empty list is returned.
            if (ToolInfo == null)
                return result;

            if (isSingleSelection) {
                result.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Tool, ToolInfo.ID, ToolInfo.HomeLocationID, -1, -1));
            }

            result.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Tool, ToolInfo.ID, ToolInfo.HomeLocationID, -1, -1));
            return result;
        }

        public override string IssuedToolDescriptionString {
            get {
                return GetDescriptionString();
            }
        }

        private string GetDescriptionString () {
            var components = new List<string>();
            if (LocationGeneric != null)
                components.Add(LocationGeneric.DisplayName);

            // For example, location "Bay 1", quantity 3 and condition text C give "Bay 1, <abbrev>
            // 3C". The condition text is appended with no separator, and the quantity shows 0 when
            // no tool is assigned.
            components.Add(string.Format("{0} {1}{2}", GUIStrings.QuantityAbbrv, ToolInfo?.Quantity ?? 0, Condition.GetConditionString()));
            return string.Join(", ", components);
        }

        protected override void UpdateConditionViewCondition () {
            // Maps the child's condition enum to the view type the base class uses for display.
            ConditionViewCondition = Condition.GetConditionViewType();
        }
    }
}
