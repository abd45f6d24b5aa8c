/*
 * Wraps a parameterless view model method as a WPF ICommand: Execute ignores its parameter and
 * calls the stored delegate, while CanExecute hands the parameter to the optional predicate.
 */
using System;
using System.Windows.Input;

namespace QTSAKlient2.ViewModels
{
    /// <summary>
    /// Command over a view model method; with no CanExecute delegate it can always execute.
    /// </summary>
    public class CommandGeneric : ICommand
    {
        private readonly ToExecute _toExecute;
        private readonly CanExecute _canExecute;

        public CommandGeneric(ToExecute toExecute) : this(toExecute, null)
        {
        }

        public CommandGeneric(ToExecute toExecute, CanExecute canExecute)
        {
            _toExecute = toExecute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Hooked to CommandManager.RequerySuggested, so WPF asks CanExecute again on its own input
        /// and focus triggers; nothing here raises the event directly.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        bool ICommand.CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _toExecute();
        }
    }
}
