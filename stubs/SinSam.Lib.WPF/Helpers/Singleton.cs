// Replacement for the maker's SinSam.Lib.WPF (not served): see README, "Stand-ins".
using System;
using System.Threading;

namespace SinSam.Lib.WPF.Helpers
{
    /// <summary>
    /// One instance of T for the process, made on first use of Instance, also through a
    /// non-public constructor.
    /// </summary>
    public abstract class Singleton<T> : IDisposable where T : class
    {
        private static readonly Lazy<T> m_Instance = new Lazy<T>(() => (T)Activator.CreateInstance(typeof(T), true), LazyThreadSafetyMode.ExecutionAndPublication);

        public static T Instance => m_Instance.Value;

        /// <summary>
        /// Set once Dispose has run.
        /// </summary>
        protected volatile bool disposed;

        private readonly object m_DisposeLock = new object();

        public bool IsDisposed => disposed;

        /// <summary>
        /// Calls InnerDispose the first time only.
        /// </summary>
        public void Dispose()
        {
            lock (m_DisposeLock)
            {
                if (disposed)
                {
                    return;
                }
                disposed = true;
            }
            InnerDispose();
        }

        protected virtual void InnerDispose()
        {
        }
    }
}
