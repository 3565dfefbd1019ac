/*
 * Overlay view model that lists kit sub-locations and lets the user inspect them one at a time. It
 * takes a queue of (location, instance displays) pairs, shows the locations sorted by DisplayName,
 * and on selection finds the matching pair by id and launches a ParentLocationInspectionOverlayVM
 * for that location's instances. When that inspection finishes, its finish type goes to
 * ParentInspectionManager.CheckForChildInspections along with the instances and the issuing flag.
 * The inspect-all command only closes this overlay with a Cancel finish type.
 */
using System.Collections.Generic;
using ToolControlDatabase.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlGUI.Shared;
using System.Windows.Data;
using System.Text;
using System.Linq;
using System.ComponentModel;
using System;

namespace ToolControlGUI.Tools.ParentChild
{
    public class KitInspectionSelectorVM : AbstractStandardDeviceOverlayVM
    {
        readonly IDisplayManagerInfo mInfo;

        readonly ToolParentDisplay mTool;

        /// <summary>
        /// Only read here (Select and First), never dequeued, so it acts as the lookup from a
        /// selected location id to its instance displays.
        /// </summary>
        readonly Queue<(WcfLocationGeneric location, List<ToolInstanceDisplay> instanceDisplays)> mLocationQueue;

        /// <summary>
        /// Not used by this class directly; it is forwarded to CheckForChildInspections after each
        /// location inspection.
        /// </summary>
        readonly bool mIssuing;

        public KitInspectionSelectorVM(IDisplayManagerInfo info, ToolParentDisplay tool, Queue<(WcfLocationGeneric location, List<ToolInstanceDisplay> instanceDisplays)> locationQueue, Action<OverlayFinishTypes> callback, bool issuing) :
            base(string.Empty, info, HelpMenuKey.Undefined, false, onFinishedCallback: callback)
        {
            mInfo = info;
            mTool = tool;
            mLocationQueue = locationQueue;
            mIssuing = issuing;
            UserInstructions = BuildTitleString(tool);

            // A separate list of just the locations becomes the view's source, so the view never
            // exposes the instance lists.
            var locations = mLocationQueue.Select(l => l.location).ToList();

            // The CollectionViewSource and its view are created inside the UI-thread launch, since
            // WPF collection views belong to the dispatcher thread that creates them.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread((Action)(() =>
            {
                mKitSubLocationsCollectionViewSource = new CollectionViewSource { Source = locations };
                KitSubLocationsCollectionView = mKitSubLocationsCollectionViewSource.View;
                // The sort applies to the view only; the locations list and the queue keep their
                // original order, which the id lookup does not depend on.
                KitSubLocationsCollectionView.SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
            }));

            InspectAllLocationsCommand = new AdvancedCommand(
                mInfo.ErrorHandlerFactory,
                location: ConditionLocations.INVALID_DEVICE_LOCATION_ID | ConditionLocations.ACTIVE_USER | ConditionLocations.SAVE_VALIDATE,
                handlerTypeOverride: HandlerType.DisplayOverlay_Background,
                writeToLog: true)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => InspectAllLocationsCommandExecute()
            };

            // Same setup as InspectAllLocationsCommand plus the CURRENT_LOCATION condition; the
            // command parameter is cast to int?, so it must be an int or null.
            InspectLocationCommand = new AdvancedCommand(
                mInfo.ErrorHandlerFactory,
                location: ConditionLocations.INVALID_DEVICE_LOCATION_ID | ConditionLocations.ACTIVE_USER | ConditionLocations.SAVE_VALIDATE | ConditionLocations.CURRENT_LOCATION,
                handlerTypeOverride: HandlerType.DisplayOverlay_Background,
                writeToLog: true)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => InspectLocationCommandExecute((int?)x)
            };
        }

        /// <summary>
        /// Yields the inspection prompt, a newline, then the tool's base string; a null prompt
        /// becomes "" so the title then starts with the newline.
        /// </summary>
        string BuildTitleString(ToolParentDisplay tool)
        {
            var sb = new StringBuilder();
            sb.Append(GUIStrings.PleaseInspectKit ?? "");
            sb.Append(Environment.NewLine);
            sb.Append(tool.BuildBaseToolString());
            return sb.ToString();
        }

        protected override bool FinishCommandCanExecute()
        {
            return true;
        }

        #region DualKitSubLocations

        public ICollectionView KitSubLocationsCollectionView { get; private set; }

        CollectionViewSource mKitSubLocationsCollectionViewSource;
        #endregion

        #region InspectAllLocations
        public AdvancedCommand InspectAllLocationsCommand { get; }

        /// <summary>
        /// Launches no inspection; it simply ends this overlay, reporting Cancel to the callback
        /// given to the constructor.
        /// </summary>
        void InspectAllLocationsCommandExecute()
        {
            FinishType = OverlayFinishTypes.Cancel;
            OnFinished();
        }
        #endregion

        #region InspectLocation

        public AdvancedCommand InspectLocationCommand { get; }

        void InspectLocationCommandExecute(int? id)
        {
            // First throws InvalidOperationException if no queued location has this id.
            var tuple = mLocationQueue.First(l => l.location?.Id == id);
            // The nested overlay is launched without finishing this one, so the user returns here
            // to pick another location.
            new ParentLocationInspectionOverlayVM(mInfo, mTool, tuple.instanceDisplays, tuple.location, ft => ParentInspectionManager.CheckForChildInspections(ft, tuple.instanceDisplays, null, mIssuing))
                .Launch();
        }

        #endregion
    }
}
