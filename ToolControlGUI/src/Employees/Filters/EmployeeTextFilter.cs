/*
 * Filter candidate that keeps employees whose display name or customer id contains the entered
 * text, ignoring case. The modify command opens an on-screen keyboard. Its result sets the filter
 * text and then adds or removes this filter's delegate on the filter manager under the filter's
 * key. Clearing resets the text before the base clear logic runs.
 */
using System.Windows.Media;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlGUI.Tools.Filters;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlGUI.Shared;

namespace ToolControlGUI.Employees.Filters
{
    public class EmployeeTextFilter : AbstractFilterCandidate
    {
        private string mFilterTargetText;
        private IDisplayManagerInfo mInfo;

        public EmployeeTextFilter(IFilterManager boss, IDisplayManagerInfo info, bool activated) : base(boss, info, FilterKeys.EmployeeTextFilter, GUIStrings.Employee, Brushes.White, "Employee_Image", activated)
        {
            mInfo = info;
        }

        protected override bool FilterDelegate(object item)
        {
            if (!string.IsNullOrEmpty(this.mFilterTargetText))
            {
                // Items may arrive wrapped in a SelectableScreenObject or as a bare WcfEmployee.
                // While text is set, anything else is filtered out.
                WcfEmployee asSelectable = item is SelectableScreenObject selected ? selected.WrappedScreenObject as WcfEmployee : item as WcfEmployee;
                if (asSelectable != null)
                {
                    // For example, the text "smi" keeps an employee whose DisplayName is "Smith"
                    // or whose customer id contains "SMI". A null CustomerId is skipped rather
                    // than searched.
                    if (asSelectable.DisplayName.IndexOf(mFilterTargetText, System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                        (asSelectable.CustomerId != null && asSelectable.CustomerId.IndexOf(mFilterTargetText, System.StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        return true;
                    }
                }

                return false;
            }

            return true;
        }

        protected override void ModifyCommandExecute()
        {
            new TouchScreenKeyboardOverlayVM(this.mInfo, TouchScreenKeyboardKeySets.FullKeyboard, GUIStrings.EnterFilterText, this.mFilterTargetText ?? string.Empty, OnFilterTextChanged).Launch();
        }

        private void OnFilterTextChanged(string result)
        {
            // A null result deactivates the filter and removes it from the manager. Any other
            // result activates it, even one that is blank after trimming, and blank text then lets
            // every item through FilterDelegate.
            this.mFilterTargetText = result?.Trim();
            if (result == null)
            {
                this.IsActive = false;
            }
            else
            {
                this.IsActive = true;
            }

            if (this.IsActive)
            {
                this.mBoss.AddFilter(this.mKey, this.FilterDelegate);
            }
            else
            {
                this.mBoss.RemoveFilter(this.mKey);
            }
        }

        protected override void ClearCommandExecute()
        {
            this.mFilterTargetText = null;
            base.ClearCommandExecute();
        }
    }
}
