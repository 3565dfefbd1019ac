namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads records of T_GET keyed by an int ID.
    /// </summary>
    public interface IGetter<T_GET> : IGetter<T_GET, int>
    {
    }
}
