/*
 * Deletes by integer id and, unlike IDbDelete, has no Add.
 */
namespace ToolControlSystem.Interfaces
{
    public interface IDbDeleteById
    {
        void Delete(int id);
    }  
}
