/*
 * Wraps a parameterless action and an optional condition as a WPF ICommand, for binding controls
 * to view-model methods.
 */
using System;
using System.Windows.Input;

namespace ChinesePinyinConverter.ViewModels
{
    /// <summary>
    /// 简单的命令实现
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool>? _canExecute;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="execute">执行方法</param>
        /// <param name="canExecute">是否可执行的方法</param>
        public RelayCommand(Action execute, Func<bool>? canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// 是否可执行
        /// </summary>
        /// <param name="parameter">参数</param>
        /// <returns>是否可执行</returns>
        public bool CanExecute(object? parameter)
        {
            // Without a condition the command is always enabled. The command parameter is ignored
            // by both CanExecute and Execute.
            return _canExecute == null || _canExecute();
        }

        /// <summary>
        /// 执行命令
        /// </summary>
        /// <param name="parameter">参数</param>
        public void Execute(object? parameter)
        {
            _execute();
        }

        /// <summary>
        /// 可执行状态改变时触发
        /// </summary>
        public event EventHandler? CanExecuteChanged
        {
            // Handlers are attached to CommandManager.RequerySuggested, so WPF re-evaluates
            // CanExecute whenever it requeries commands. The command never raises the event
            // itself.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
