/*
 * A row in the clear-at-return prompt that pairs one tool with one of its statuses. It exposes
 * display strings, the user's clear permission and a condition view value. The constructor
 * registers a callback on the tool's ChangedCallbacks under the class name, and that callback
 * recomputes the condition view. Dispose removes the callback. Because the key is the class name,
 * a tool keeps only one such callback at a time.
 */
using System.Collections.ObjectModel;
using Common;
using ToolControlDatabase.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools.ToolStatus
{
    public class ClearStatusPromptDisplay : NotifyPropertyChangedBase, IToolDisplay<ToolStatusDisplay>
    {
        public string StatusName { get; }
        public string StatusEmployee { get; }
        public bool HasPermissionToClear { get; }

        public ToolDisplay ToolInfo { get; }
        public ToolStatusDisplay StatusToPromptForClear { get; }

        public string ToolDescriptionString => ToolInfo.ToolDescriptionString;
        public string IssuedToolDescriptionString { get; }
        public string PrimaryGridData => ToolInfo.PrimaryGridData;
        public string LocationInfo => ToolInfo.LocationInfo;
        private ConditionViewTypes mConditionViewCondition;

        public ConditionViewTypes ConditionViewCondition
        {
            get => mConditionViewCondition;
            private set
            {
                // A notification is raised only when the value really changes, so repeated tool
                // callbacks with the same inputs do not refresh the view.
                if (value != mConditionViewCondition)
                {
                    mConditionViewCondition = value;
                    OnPropertyChanged(nameof(ConditionViewCondition));
                }
            }
        }

        public string ConditionSort => ConditionViewCondition.SortCode();

        /// <summary>
        /// The condition is worked out from the status's alerted and managed-out-of-box flags and
        /// the tool's issued-returnable and issued-nonreturnable flags. Every other input is fixed
        /// at false.
        /// </summary>
        private void OnToolChanged(ToolDisplay tool)
        {
            var statusAlerted = StatusToPromptForClear.IsStatusAlerted;
            var retRtnble = ToolInfo.IsIssuedReturnable;
            var retNonRtnble = ToolInfo.IsIssuedNonReturnable;
            ConditionViewCondition = ConditionViewHelper.UpdateConditionView(statusAlerted, StatusToPromptForClear.IsManagedOutOfBox,
                                                                             retRtnble, retNonRtnble, false, false,
                                                                             false, false, false);
        }

        public void Dispose()
        {
            ToolInfo.ChangedCallbacks.Remove(nameof(ClearStatusPromptDisplay));
        }

        public bool IsPersonalTool { get; }
        public ReadOnlyObservableCollection<ToolStatusDisplay> ToolStatusesCollection => ToolInfo.ToolStatusesCollection;

        public ClearStatusPromptDisplay(ToolDisplay toolInfo, ToolStatusDisplay statusToPromptForClear, bool userHasClearPermission)
        {
            ToolInfo = toolInfo;
            // Any entry under the same key is removed first. A tool that appears in several rows,
            // one per prompted status, therefore keeps only the callback of the last row built.
            ToolInfo.ChangedCallbacks.Remove(nameof(ClearStatusPromptDisplay));
            ToolInfo.ChangedCallbacks.Add(nameof(ClearStatusPromptDisplay), OnToolChanged);

            StatusToPromptForClear = statusToPromptForClear;
            IssuedToolDescriptionString = StatusToPromptForClear.GetStatusDescriptionString();
            StatusName = StatusToPromptForClear.StatusType.NameText.ToString();
            StatusEmployee = StatusToPromptForClear.Employee.DisplayName;
            HasPermissionToClear = userHasClearPermission;
            // Called once here so that ConditionViewCondition is set before the first tool change
            // arrives.
            OnToolChanged(ToolInfo);
        }
    }
}
