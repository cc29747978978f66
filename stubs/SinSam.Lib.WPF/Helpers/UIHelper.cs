// Replacement for the maker's SinSam.Lib.WPF (not served): see README, "Stand-ins".
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace SinSam.Lib.WPF.Helpers
{
    /// <summary>
    /// Runs code on the WPF application's UI thread. Without a WPF application (a test, or a
    /// runtime with no PresentationFramework, such as Mono) the code runs on the calling thread.
    /// </summary>
    public static class UIHelper
    {
        /// <summary>
        /// The hardware rendering tier: 0 software, 1 partial, 2 full acceleration; 0 where WPF
        /// cannot tell.
        /// </summary>
        public static int Tier
        {
            get
            {
                try
                {
                    return RenderTier();
                }
                catch
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Runs the action on the UI thread and waits for it.
        /// </summary>
        public static void InvokeOnUI(Action action)
        {
            Dispatcher dispatcher = UIDispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
                return;
            }
            dispatcher.Invoke(DispatcherPriority.Normal, action);
        }

        /// <summary>
        /// Queues the action on the UI thread and returns at once.
        /// </summary>
        public static void BeginInvokeOnUI(Action action)
        {
            Dispatcher dispatcher = UIDispatcher;
            if (dispatcher == null)
            {
                action();
                return;
            }
            dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }

        private static Dispatcher UIDispatcher
        {
            get
            {
                try
                {
                    return ApplicationDispatcher();
                }
                catch
                {
                    return null;
                }
            }
        }

        // Kept apart so that a runtime without PresentationFramework fails here, where it is caught.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dispatcher ApplicationDispatcher()
        {
            return Application.Current?.Dispatcher;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int RenderTier()
        {
            return RenderCapability.Tier >> 16;
        }
    }
}
