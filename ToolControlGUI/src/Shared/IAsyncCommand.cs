/*
 * Extends ICommand with an awaitable execute and a CanExecute check that takes no parameter.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace ToolControlGUI.Shared
{
    public interface IAsyncCommand : ICommand
    {
        Task ExecuteAsync(object parameter);
        bool CanExecute();
    }
}
