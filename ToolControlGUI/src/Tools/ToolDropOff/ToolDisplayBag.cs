/*
 * Groups dropped-off tools into bags, one per tracking tag. Each bag holds its tools plus display
 * text: the tag, a tool count, and who dropped the bag off. It also exposes grid-style properties,
 * some fixed to null or false. DivideToolsIntoBags builds the bags from service records.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlDatabase.DisplayClasses;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.ToolDropOff
{
    public class ToolDisplayBag
    {
        public List<ToolDisplay> ToolsInBag;
        public string BagTag;
        public string ToolCountString;
        public string IssuedUserString;
        public ToolDisplayBag(string bagTag, WcfEmployee dropOffEmployee, IEnumerable<ToolDisplay> tools)
        {
            BagTag = bagTag;
            ToolsInBag = tools.ToList();
            // For example, three tools give "3 " followed by GUIStrings.Tools.
            ToolCountString = $"{ToolsInBag.Count} {GUIStrings.Tools}";
            // For an empty bag, IssuedUserString stays null.
            if(ToolsInBag.Count > 0)
            {
                // Only the first tool's issued employee is looked at; the other tools are not
                // compared.
                WcfEmployee IssuedEmployee = ToolsInBag.First().IssuedTool?.Employee;
                // For example, with drop-off employee Id 5 named A and issued employee Id 7 named
                // B, the text is "A (returned for B)". When the issued employee is missing or has
                // the same Id, only A is shown.
                if(IssuedEmployee != null && IssuedEmployee.Id != dropOffEmployee.Id)
                {
                    IssuedUserString = dropOffEmployee.DisplayName + " (returned for " + IssuedEmployee.DisplayName + ")";
                }
                else
                {
                    IssuedUserString = dropOffEmployee.DisplayName;
                }
            }
        }

        /// <summary>
        /// Bags come out in the order their tags first appear, following LINQ GroupBy. Tools with a
        /// null tag share one bag. Each bag's drop-off employee is the Originator of its first
        /// tool, and every record is converted through the factory using the shared cache.
        /// </summary>
        public static List<ToolDisplayBag> DivideToolsIntoBags(IEnumerable<WcfToolDisplay> tools, ToolDisplayCache cache)
        {
            return tools.GroupBy(td => td.TrackingTag)
                                .Select(t => new ToolDisplayBag(t.Key, 
                                        t.First().Originator, 
                                        t.Select(tg => ToolDisplayFactory.CreateToolDisplay(tg, cache)))).ToList();
        }

        /// <summary>
        /// These read-only properties give a bag fixed values for grid columns: the tag, the count
        /// text, the user text, a null drawer, and false for every flag.
        /// </summary>
        public string PrimaryGridData { get { return BagTag; } }
        public int? Drawer { get { return null; } }
        public string ToolDescriptionString { get { return ToolCountString; } }
        public string IssuedToolDescriptionString { get { return IssuedUserString; } }
        public bool IsStatusAlerted { get => false; }
        public bool IsIssuedReturnable { get => false; }
        public bool IsIssuedNonReturnable { get => false; }
        public bool IsManagedOutOfBox { get => false; }
    }
}
