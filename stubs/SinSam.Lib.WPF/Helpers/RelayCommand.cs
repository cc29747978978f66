// Replacement for the maker's SinSam.Lib.WPF (not served): see README, "Stand-ins".
using System;

namespace SinSam.Lib.WPF.Helpers
{
    /// <summary>
    /// A command that runs an action with its parameter; handed on to MVVM Light's.
    /// </summary>
    public class RelayCommand<T> : GalaSoft.MvvmLight.CommandWpf.RelayCommand<T>
    {
        /// <param name="execute">what the command runs</param>
        /// <param name="keepTargetAlive">false holds the action's target weakly</param>
        public RelayCommand(Action<T> execute, bool keepTargetAlive = false) : base(execute, keepTargetAlive)
        {
        }
    }
}
