/*
 * Wraps a ToolDisplay for one audit and passes most values straight through. It picks the location
 * label and the description text by the audit's tool type. ReloadToolDisplay can swap the wrapped
 * display later and raises a change notification so bound views re-read it. The audit type stays
 * fixed for the life of the object.
 */
using System.Collections.ObjectModel;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.DisplayClasses
{
    public class AuditToolDisplay : Common.NotifyPropertyChangedBase, IToolDisplay<ToolStatusDisplay>, IToolDisplay
    {
        private ToolDisplay mToolDisplay;
        private readonly WcfAuditType mAuditType;

        public AuditToolDisplay(ToolDisplay t, WcfAuditType auditType)
        {
            mToolDisplay = t;
            mAuditType = auditType;
        }

        public void ReloadToolDisplay(ToolDisplay newToolDisplay)
        {
            mToolDisplay = newToolDisplay;
            // An empty property name signals that all properties may have changed, which is needed
            // because every pass-through now reads from the new display.
            OnPropertyChanged(string.Empty);
        }

        public ReadOnlyObservableCollection<ToolStatusDisplay> ToolStatusesCollection => mToolDisplay.ToolStatusesCollection;

        public int Id => mToolDisplay.Id;      

        public ToolDisplay Tool => mToolDisplay;

        public string PrimaryGridData => mToolDisplay.PrimaryGridData;

        public string LocationInfo
        {
            get
            {
                // Issued is checked first, so a tool that is both issued and in a kit shows as
                // issued.
                if (mToolDisplay.IsIssued)
                {
                    return GUIStrings.Issued;
                }
                else if (mToolDisplay.IsInKit)
                {
                    return GUIStrings.InKitAbbrev;
                }
                else
                {
                    return GUIStrings.Present;
                }
            }
        }

        public string ToolDescriptionString => mToolDisplay.ToolDescriptionString;

        public string IssuedToolDescriptionString
        {
            get
            {
                // Employee and missing-tool audits show the status description and maintenance
                // audits list due dates. The location-style types, and any value not listed, fall
                // back to the issued description.
                switch (mAuditType.ToolType)
                {
                    case AuditToolTypes.AtLocation:
                    case AuditToolTypes.KitTools:
                    case AuditToolTypes.ShiftMachineTools:
                    case AuditToolTypes.UnassignedTools:
                    case AuditToolTypes.EmployeeKitTools:
                    case AuditToolTypes.EmployeeTurnInTools:
                        return mToolDisplay.IssuedToolDescriptionString;
                    case AuditToolTypes.EmployeeTools:
                    case AuditToolTypes.MissingTools:
                        return mToolDisplay.StatusDescriptionString;
                    case AuditToolTypes.Maintenance:
                        // This gives one line per maintenance, with its type and its due date in
                        // the current culture's short date format ("d"). A tool with no
                        // maintenances gives an empty string.
                        return string.Join("\n", mToolDisplay.ToolMaintenances.Select(tm =>
                            $"{tm.MaintenanceType}: {GUIStrings.DueDate} {tm.ToolMaintenance.DueDate:d}"));
                    default:
                        return mToolDisplay.IssuedToolDescriptionString;
                }
            }
        }

        /// <summary>
        /// Audit rows always report false here, whatever the wrapped tool is.
        /// </summary>
        public bool IsPersonalTool => false;

        public ConditionViewTypes ConditionViewCondition => mToolDisplay.ConditionViewCondition;
        public string ConditionSort => mToolDisplay.ConditionSort;
    }
}
