/*
 * Wraps delegates as WPF commands, with and without a typed parameter. Neither class raises
 * CanExecuteChanged itself: subscriptions are forwarded to CommandManager.RequerySuggested, so
 * availability is re-evaluated when WPF re-queries or when code calls InvalidateRequerySuggested.
 */
using System;
using System.Windows.Input;

namespace DiskSpaceCleaner.ViewModels
{
    /// <summary>
    /// 无参数命令基类
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool>? _canExecute;

        public RelayCommand(Action execute, Func<bool>? canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler? CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        /// Without a predicate, the command is always executable.
        /// </summary>
        public bool CanExecute(object? parameter) => _canExecute == null || _canExecute();
        public void Execute(object? parameter) => _execute();
    }

    /// <summary>
    /// 带参数命令基类
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T?> _execute;
        private readonly Func<T?, bool>? _canExecute;

        public RelayCommand(Action<T?> execute, Func<T?, bool>? canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler? CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        /// The parameter is cast to T, so for a value type such as an enum, a null or wrongly typed
        /// parameter throws.
        /// </summary>
        public bool CanExecute(object? parameter) => _canExecute == null || _canExecute((T?)parameter);
        public void Execute(object? parameter) => _execute((T?)parameter);
    }
}
