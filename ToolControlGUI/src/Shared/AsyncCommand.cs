/*
 * Runs a task-returning delegate as a command and reports itself not executable while that task is
 * pending. ICommand.Execute starts ExecuteAsync without awaiting it and hands the task to
 * FireAndForgetSafeAsync with the display info and location.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
	public interface IAsyncCommand
	{
		Task ExecuteAsync(object parameter);

		bool CanExecute();
	}

	public class AsyncCommand : IAsyncCommand, ICommand
	{
		private bool _isExecuting;
		private readonly Func<object, Task> _execute;
		private readonly Func<bool> _canExecute;
		private readonly IDisplayManagerInfo _info;
		private readonly ConditionLocations _location;

		public event EventHandler CanExecuteChanged;

		public AsyncCommand(Func<object, Task> execute, Func<bool> canExecute, ConditionLocations location, IDisplayManagerInfo info)
		{
			_execute = execute;
			_canExecute = canExecute;
			_info = info;
			_location = location;
		}

		/// <summary>
		/// A null canExecute delegate counts as always true.
		/// </summary>
		public bool CanExecute() => !_isExecuting && (_canExecute?.Invoke() ?? true);

		public async Task ExecuteAsync(object parameter)
		{
			if (this.CanExecute())
			{
				try
				{
					_isExecuting = true;
					await _execute.Invoke(parameter);
				}
				finally
				{
					_isExecuting = false;
				}
			}

			// Raised after the task completes or fails, so bound controls query CanExecute again
			// once _isExecuting is false.
			this.RaiseCanExecuteChanged();
		}

		public void RaiseCanExecuteChanged() => this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);

		bool ICommand.CanExecute(object parameter) => this.CanExecute();

		void ICommand.Execute(object parameter) => this.ExecuteAsync(parameter).FireAndForgetSafeAsync(_info, _location);
	}
}
