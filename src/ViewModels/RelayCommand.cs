/*
 * Wraps delegates as a WPF ICommand. Execute forwards the parameter to the stored action, and
 * CanExecute asks the optional predicate, treating a missing one as true. CanExecuteChanged
 * subscriptions are forwarded to CommandManager.RequerySuggested, so WPF re-queries on its own
 * triggers.
 */
using System;
using System.Windows.Input;

namespace ObvoTix.ViewModels
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object?> _execute;
        private readonly Func<object?, bool>? _canExecute;

        /// <summary>
        /// Adapts parameterless delegates into object-taking ones that ignore the parameter.
        /// </summary>
        public RelayCommand(Action execute, Func<bool>? canExecute = null)
            : this(_ => execute(), canExecute == null ? null : _ => canExecute())
        {
            // The chained constructor is handed a non-null lambda, so a null execute is caught here.
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));
        }
        public RelayCommand(Action<object?> execute, Func<object?, bool>? canExecute = null)
        {
            this._execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this._canExecute = canExecute;
        }
        public event EventHandler? CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }
        public bool CanExecute(object? parameter)
        {
            // With no predicate, the command is always executable.
            return _canExecute?.Invoke(parameter) ?? true;
        }
        public void Execute(object? parameter)
        {
            _execute(parameter);
        }
    }
}
