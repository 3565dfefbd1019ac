namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Augmentation of WcfTool that I use internally. This gets serialized and pushed to the client.
    /// </summary>
    public class WcfToolPlus
    {
        /// <summary>
        /// All values are fixed at construction; the properties are read-only, so a change needs a
        /// new instance.
        /// </summary>
        public WcfToolPlus(
            WcfTool tool,
            bool isIssued,
            bool hasStatus,
            bool hasMaintenances,
            WcfToolsParentChild parent,
            WcfToolsParentChild[] children)
        {
            Tool = tool;
            IsIssued = isIssued;
            HasStatus = hasStatus;
            HasMaintenances = hasMaintenances;
            Parent = parent;
            Children = children;
        }

        public WcfTool Tool { get; }
        public bool IsIssued { get; }
        public bool HasStatus { get; }
        public bool HasMaintenances { get; }

        /// <summary>
        /// Parent and Children hold the tool's place in a parent/child hierarchy; Children is
        /// stored as given and is not copied.
        /// </summary>
        public WcfToolsParentChild Parent { get; }
        public WcfToolsParentChild[] Children { get; }
    }
}
