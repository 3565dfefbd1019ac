/*
 * Overlay view model that asks the user to inspect the children stored in one kit location. The
 * constructor builds the instruction title from the parent tool and location, and builds a
 * part-number-sorted view of the children on the UI thread. It flags an empty location, publishes
 * an event to ignore user scans, and announces the location name. Finishing is always allowed; it
 * marks the result Confirmed and publishes the event to accept scans again before the base finish
 * runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Data;
using ToolControlDatabase.DisplayClasses;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.ParentChild
{
    public class ParentLocationInspectionOverlayVM : AbstractStandardDeviceOverlayVM
    {
        private CollectionViewSource mKitToolsCollectionViewSource;
        public ICollectionView KitToolsCollectionView { get; private set; }
        public override string UserInstructions { get; protected set; }
        public string EmptyKitWarning { get; }
        public bool IsKitEmpty { get; }

        public ParentLocationInspectionOverlayVM(IDisplayManagerInfo info, ToolParentDisplay tool, List<ToolInstanceDisplay> children, WcfLocationGeneric locationGeneric, Action<OverlayFinishTypes> onFinishedCallback) : base(string.Empty, info, HelpMenuKey.Undefined, false, 0, false, onFinishedCallback)
        {
            UserInstructions = BuildTitleString(tool, locationGeneric);
            EmptyKitWarning = GUIStrings.KitIsEmpty;
            // True for any location with no children, including the (null, empty list) entry that
            // ParentInspectionManager queues for a kit with no locations and no quantity children.
            IsKitEmpty = children.Count == 0;           

            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                mKitToolsCollectionViewSource = new CollectionViewSource { Source = children };
                KitToolsCollectionView = mKitToolsCollectionViewSource.View;

                KitToolsCollectionView.SortDescriptions.Add(new SortDescription("Tool.MasterTool.PartNumber", ListSortDirection.Ascending));
            });
            // Scans stay ignored from here until OnFinished publishes false, so the two publishes
            // must stay paired.
            Info.EventManager.GetEvent<UserScanIgnoreEvent>().Publish(true);

            // The quantity-children entry has a null location, so nothing is announced for it.
            if (locationGeneric != null) Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, locationGeneric.DisplayName));
        }

        protected override bool FinishCommandCanExecute()
        {
            // The overlay can always be confirmed, even when the kit location is empty.
            return true;
        }

        protected override void FinishCommandExecute()
        {
            // The result is Confirmed before the base finish logic runs.
            FinishType = OverlayFinishTypes.Confirmed;
            base.FinishCommandExecute();
        }

        protected override void OnFinished()
        {
            // Scans are accepted again before the base finish runs.
            Info.EventManager.GetEvent<UserScanIgnoreEvent>().Publish(false);
            base.OnFinished();
        }

        private string BuildTitleString(ToolParentDisplay tool, WcfLocationGeneric locationGeneric)
        {
            var sb = new StringBuilder();
            // A null location leaves the first line ending in ": " with no name after it.
            sb.Append(GUIStrings.PleaseInspectKit + ": " + locationGeneric?.DisplayName);
            sb.Append(Environment.NewLine);
            sb.Append(tool.BuildBaseToolString());
            sb.Append(Environment.NewLine);

            var toolStringList = new List<string>();
            if (!string.IsNullOrEmpty(tool.ToolInfo.CustomerID))
            {
                toolStringList.Add(GUIStrings.CustomerId + ": " + tool.ToolInfo.CustomerID);
            }

            if (!string.IsNullOrEmpty(tool.ToolInfo.SerialNumber))
            {
                toolStringList.Add(GUIStrings.SerialNumber + ": " + tool.ToolInfo.SerialNumber);
            }

            // A user-defined field is shown only when both its title and its value are non-empty.
            if (!string.IsNullOrEmpty(tool.UserDefinedFieldTitle01) && !string.IsNullOrEmpty(tool.ToolInfo.User01))
            {
                toolStringList.Add(tool.UserDefinedFieldTitle01 + ": " + tool.ToolInfo.User01);
            }

            if (!string.IsNullOrEmpty(tool.UserDefinedFieldTitle02) && !string.IsNullOrEmpty(tool.ToolInfo.User02))
            {
                toolStringList.Add(tool.UserDefinedFieldTitle02 + ": " + tool.ToolInfo.User02);
            }

            // For example, with CustomerID C1 and SerialNumber S1 the last line is the customer
            // label with C1, a comma, then the serial label with S1. With no fields set, the title
            // ends after the newline.
            sb.Append(string.Join(", ", toolStringList));

            return sb.ToString();
        }
    }
}
