namespace ToolControlSystem.Interfaces
{
    /// <summary>
    /// Adds Update on top of Add, for stores that change existing rows.
    /// </summary>
    public interface IDbUpdaterFull<T> : IDbUpdater<T> where T : class
    {
        void Update(T addObject);
    }

}
