/*
 * Presents one tracking bag of in-process tools as a single display row. The constructor computes
 * every string up front from the bag: a sorted list of distinct compartments, a tool count, and a
 * description of who the tools are issued to. The list of tools in process is still read live from
 * the bag. An extension method gathers the distinct compartment numbers across several bags.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ToolControlDatabase.DisplayClasses;
using ToolControlGUI.ServiceInterface;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.InProcess
{
    public class ToolDisplayBag : IToolDisplay<IToolStatusDisplay>
    {
        private readonly WcfTrackingBag mTrackingBag;

        public string BagTag => mTrackingBag.Tag;

        public List<WcfToolInProcess> ToolsInProcess => mTrackingBag.ToolsInProcess;

        private readonly string mToolCountString;
        private readonly string mCompartmentString;
        public int NumberOfToolsInBag { get; }


        public ToolDisplayBag(WcfTrackingBag trackingBag)
        {
            mTrackingBag = trackingBag;
            // Duplicate compartments collapse and the rest are sorted, so compartments 3, 1, 3
            // give "1, 3".
            mCompartmentString = string.Join(", ", mTrackingBag.ToolsInProcess.Select(tip => tip.Compartment).Distinct()
                .OrderBy(c => c));
            // The count comes from the bag's own number rather than from the list length.
            NumberOfToolsInBag = mTrackingBag.NumberOfToolsInProcess;

            mToolCountString = $"{NumberOfToolsInBag} {GUIStrings.Tools}";
            // With no tools, IssuedToolDescriptionString is never assigned and stays null.
            if (NumberOfToolsInBag > 0)
            {
                // Groups by the responsible employee id and takes the display name from the first
                // tool in each group.
                var distinctIssuedToEmp =
                    mTrackingBag.ToolsInProcess.GroupBy(tip => tip.RespEmpId)
                        .Select(emp=>
                            new WcfNameId(emp.Key, emp.First().RespEmpDisplayName)).ToList();

                // Tools without an issued-to employee are skipped, and employees are deduplicated
                // by id.
                var distinctReceivedEmployees =
                    mTrackingBag.ToolsInProcess.Select(tip=>tip.IssuedToEmp).Where(emp=>emp !=null).GroupBy(emp=>emp.Id).
                        Select(emp=>emp.First()).ToList();
                
                var issuedTo = string.Join(", ", distinctIssuedToEmp.Select(n => n.DisplayName));
                var receivedBy =  string.Join(", ", distinctReceivedEmployees.Select(n => n.DisplayName));
                // When the responsible and issued-to names differ, both are shown, for example "A
                // (Issued: B)", using the localized label.
                if (string.IsNullOrEmpty(receivedBy) || issuedTo == receivedBy)
                {
                    IssuedToolDescriptionString = issuedTo;
                }
                else
                {
                    IssuedToolDescriptionString = issuedTo + " (" + GUIStrings.Issued + ": " + receivedBy + ")";
                }
            }           
        }

        /// <summary>
        /// Shows as "#1, 3", then a new line, then the bag tag in parentheses.
        /// </summary>
        public string PrimaryGridData =>
            "#" + mCompartmentString + System.Environment.NewLine + "(" + BagTag + ")";
        
        public string ToolDescriptionString => mToolCountString ?? "";
        public string IssuedToolDescriptionString { get; }
        public ConditionViewTypes ConditionViewCondition => ConditionViewTypes.NoCondition;
        public string ConditionSort => ConditionViewCondition.SortCode();
        public bool IsPersonalTool => false;
        public string LocationInfo => null;

        /// <summary>
        /// A new empty collection is built on every access, so a bag row never lists tool statuses.
        /// </summary>
        public ReadOnlyObservableCollection<IToolStatusDisplay> ToolStatusesCollection =>
            new ReadOnlyObservableCollection<IToolStatusDisplay>(new ObservableCollectionRange<IToolStatusDisplay>());
    }

    public static class ToolDisplayBagExtensions
    {
        public static List<int> GetDistinctListOfCompartments(this List<ToolDisplayBag> bags)
        {
            // Null compartments are skipped and duplicates across all bags are removed; the list
            // is left in first-seen order and is not sorted.
            return bags.SelectMany(bag => bag.ToolsInProcess.Where(tip => tip.Compartment != null)
                .Select(tip=>tip.Compartment.Value)).Distinct().ToList();
        }
    }
}
