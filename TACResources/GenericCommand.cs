using System;
using System.Windows.Input;

namespace TACResources
{
	/// <summary>
	/// Command that runs an action; when a condition is given, it can run only while the condition holds.
	/// </summary>
	public class GenericCommand : ICommand
	{
		private readonly Action _execute;
		private readonly Func<bool> _canExecute;

		public GenericCommand(Action execute, Func<bool> canExecute = null)
		{
			_execute = execute;
			_canExecute = canExecute;
		}

		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		public bool CanExecute(object parameter)
		{
			return _canExecute == null || _canExecute();
		}

		public void Execute(object parameter)
		{
			_execute();
		}
	}

	/// <summary>
	/// Command that runs an action with the typed command parameter.
	/// </summary>
	public class GenericCommand<T> : ICommand
	{
		private readonly Action<T> _execute;
		private readonly Func<T, bool> _canExecute;

		public GenericCommand(Action<T> execute, Func<T, bool> canExecute = null)
		{
			_execute = execute;
			_canExecute = canExecute;
		}

		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		public bool CanExecute(object parameter)
		{
			return _canExecute == null || _canExecute(ToParameter(parameter));
		}

		public void Execute(object parameter)
		{
			_execute(ToParameter(parameter));
		}

		private static T ToParameter(object parameter)
		{
			return parameter == null ? default(T) : (T)parameter;
		}
	}

	/// <summary>
	/// Command with a display name, e.g. an entry of a table's export menu.
	/// </summary>
	public class NamedGenericCommand : GenericCommand
	{
		public string Name { get; private set; }

		public NamedGenericCommand(string name, Action execute)
			: base(execute)
		{
			Name = name;
		}
	}
}
