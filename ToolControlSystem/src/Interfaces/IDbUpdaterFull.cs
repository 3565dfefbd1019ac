namespace ToolControlSystem.Interfaces
{
    /// <summary>
    /// Adds Update on top of Add and bulk Add, for stores that change existing rows.
    /// </summary>
    public interface IDbUpdaterFull<T> : IDbUpdater<T>, IDbUpdaterBulk<T> where T : class
    {
        void Update(T addObject);
    }

}
