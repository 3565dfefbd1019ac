using System.Linq;
using ToolControlDatabase.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.PersonalTools
{
    /// <summary>
    /// A personal tool (an employee's own tool, kept outside the inventory) as a row of the
    /// drop-off, tracking bag and pick-up lists. Its statuses are the personal tool's status flags,
    /// named from the status types of the display cache.
    /// </summary>
    public class DropOffPersonalTool : IDropOffToolDisplay
    {
        private readonly ToolDisplayCache mToolDisplayCache;

        /// <summary>
        /// The status flags the personal tool came with; UndoStatusChanges goes back to them.
        /// </summary>
        private readonly ulong mStartingStatusFlags;

        public WcfPersonalTool PersonalTool { get; }

        public DropOffPersonalTool(WcfPersonalTool personalTool, ToolDisplayCache toolDisplayCache)
        {
            PersonalTool = personalTool;
            mToolDisplayCache = toolDisplayCache;
            mStartingStatusFlags = personalTool.StatusFlags;
        }

        public string PrimaryGridData => PersonalTool.PartNumber;

        /// <summary>
        /// A personal tool has no compartment of its own.
        /// </summary>
        public string LocationInfo => null;

        public string ToolDescriptionString => PersonalTool.Description;

        /// <summary>
        /// The owner stands where an inventory tool shows whom it is issued to.
        /// </summary>
        public string IssuedToolDescriptionString => PersonalTool.OwnerDisplayName;

        public bool IsPersonalTool => true;

        public ConditionViewTypes ConditionViewCondition => ConditionViewTypes.NoCondition;

        public string ConditionSort => ConditionViewCondition.SortCode();

        /// <summary>
        /// Names of the statuses set since the personal tool was loaded, e.g. "Lost, Repair
        /// Requested".
        /// </summary>
        public string StatusChangesString => string.Join(", ",
            PersonalTool.Statuses
                .Where(s => (mStartingStatusFlags & (1UL << (int)s)) == 0)
                .Select(s => mToolDisplayCache.StatusTypes.FirstOrDefault(st => st.Id == (int)s)?.DisplayName ?? s.ToString()));

        public int? InProcessId { get; set; }

        public int ItemId => PersonalTool.Id;

        public void UndoStatusChanges()
        {
            PersonalTool.StatusFlags = mStartingStatusFlags;
        }
    }
}
