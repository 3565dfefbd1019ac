namespace ToolControlSystem.Enums
{
    /// <summary>
    /// Tab indexes that hot link navigation opens an editor at.
    /// </summary>
    public static class HotLinkNavigationIds
    {
        public const int AboutHotLink = 0;
    }
}
