// Stand-in for the outside ASTUIExtendAPI library: a command built from two delegates.
// ICommand lives in System.dll; CommandManager (WPF) is only reached when a binding
// subscribes to CanExecuteChanged, so creating a command needs no WPF.
using System;
using System.Windows.Input;

namespace ASTUIExtendAPI.MVVM
{
    /// <summary>
    /// An ICommand that runs a delegate and asks an optional predicate whether it may run.
    /// </summary>
    public class CommandBase : ICommand
    {
        #region Fields
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates the command. A null canExecute means the command is always enabled.
        /// </summary>
        public CommandBase(Action<object> execute, Predicate<object> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            _execute = execute;
            _canExecute = canExecute;
        }
        #endregion

        #region ICommand
        /// <summary>
        /// Follows CommandManager.RequerySuggested, so WPF asks CanExecute again after input.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                if (_canExecute != null)
                {
                    CommandManager.RequerySuggested += value;
                }
            }
            remove
            {
                if (_canExecute != null)
                {
                    CommandManager.RequerySuggested -= value;
                }
            }
        }

        /// <summary>
        /// True when no predicate was given, otherwise the predicate's answer for the parameter.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        /// <summary>
        /// Runs the execute delegate with the parameter.
        /// </summary>
        public void Execute(object parameter)
        {
            _execute(parameter);
        }
        #endregion
    }
}
