/*
 * Adapts two optional delegates to WPF's ICommand. CanExecute is true when no predicate is set,
 * and Execute does nothing without an action. CanExecuteChanged handlers are attached to
 * CommandManager.RequerySuggested, so re-evaluation follows WPF's global requery.
 */
using System;
using System.Windows.Input;

namespace ToolControlSystem
{
    public class SimpleCommand : ICommand
    {
        public Predicate<object> CanExecuteDelegate { get; set; }
        public Action<object> ExecuteDelegate { get; set; }

        public virtual bool CanExecute(object parameter) => CanExecuteDelegate == null || CanExecuteDelegate(parameter);

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public virtual void Execute()
        {
            ExecuteDelegate?.Invoke(null);
        }

        public virtual void Execute(object parameter)
        {
            ExecuteDelegate?.Invoke(parameter);
        }
    }
}
