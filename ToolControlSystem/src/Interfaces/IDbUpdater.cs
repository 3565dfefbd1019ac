/*
 * Single-item Add, the base that IDbDelete and IDbUpdaterFull extend.
 */
namespace ToolControlSystem.Interfaces
{
    public interface IDbUpdater<T> where T : class
    {
        void Add(T addObject);
    }   
}
