namespace ToolControlSystem
{
    /// <summary>
    /// Names shared by the data contracts of the tool control system.
    /// </summary>
    public static class ToolControlDataModel
    {
        /// <summary>
        /// The namespace the data contract serializer gives to types of this namespace by default.
        /// </summary>
        public const string ToolControlSystemNamespace = "http://schemas.datacontract.org/2004/07/ToolControlSystem";
    }
}
