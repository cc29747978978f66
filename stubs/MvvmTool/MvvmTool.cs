// Replacement for the maker's MVVM library MvvmTool (not served), handed on to MVVM Light: see
// README, "Stand-ins".
using System;
using GalaSoft.MvvmLight.Messaging;

namespace MvvmTool
{
    /// <summary>
    /// Base of the view models: Set(ref field, value) raises PropertyChanged for the calling
    /// property when the value changes.
    /// </summary>
    public class NotifyBase : GalaSoft.MvvmLight.ObservableObject
    {
    }

    /// <summary>
    /// A command that runs an action.
    /// </summary>
    public class RelayCommand : GalaSoft.MvvmLight.CommandWpf.RelayCommand
    {
        public RelayCommand(Action execute) : base(execute)
        {
        }
    }

    /// <summary>
    /// Messages between objects: Default.Register&lt;TMessage&gt;(recipient, action) receives what
    /// Default.Send&lt;TMessage, TTarget&gt;(message) sends to recipients of type TTarget.
    /// </summary>
    public static class Messenger
    {
        public static IMessenger Default => GalaSoft.MvvmLight.Messaging.Messenger.Default;
    }
}
