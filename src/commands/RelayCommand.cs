/*
 * Adapts a delegate to ICommand: Execute passes its parameter straight to the delegate, and
 * CanExecute returns true for any parameter.
 */
using System;
using System.Windows.Input;
namespace appupdatercommon.commands
{
	public class RelayCommand : ICommand
	{
		public event EventHandler CanExecuteChanged = delegate { };
		private readonly Action<object> _execute;
		public RelayCommand(Action<object> execute)
		{
			_execute = execute;
		}
		public void Execute(object parameter)
		{
			_execute(parameter);
		}
		public bool CanExecute(object parameter)
		{
			return true;
		}
	}
}
