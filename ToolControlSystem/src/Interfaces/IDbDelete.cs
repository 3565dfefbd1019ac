/*
 * Adds Delete of a given item to IDbUpdater's Add.
 */
namespace ToolControlSystem.Interfaces
{
    public interface IDbDelete<T> : IDbUpdater<T> where T : class
    {
        void Delete(T deleteItem);
    }  
}
