/*
 * Keeps a list of disposable instances so they can all be released together. Add and Remove skip
 * null and guard the list with m_Lock. A duplicate Add is stored twice, and Remove drops only the
 * first match. ClearUp copies the list under the lock and disposes each instance with the lock
 * released. It ignores exceptions so one failure does not stop the rest, then empties the list,
 * dropping anything added meanwhile without disposing it.
 */
using SinSam.Lib.WPF.Helpers;
using System;
using System.Collections.Generic;

namespace WhileboardMain.Helpers
{
    internal static class SingletonInstances
    {
        static readonly List<IDisposable> m_Instances = new List<IDisposable>();
        static object m_Lock = new object();
        internal static void Add<T>(T instance) where T : IDisposable
        {
            if (instance == null)
                return;
            lock (m_Lock)
            {
                m_Instances.Add(instance);
            }
        }

        internal static bool Remove<T>(T instance) where T : IDisposable
        {
            if (instance == null)
                return false;
            lock (m_Lock)
            {
                return m_Instances.Remove(instance);
            }
        }

        internal static void ClearUp()
        {
            IDisposable[] instances;
            lock (m_Lock)
            {
                instances = m_Instances.ToArray();
            }
            foreach (var i in instances)
            {
                try
                {
                    i.Dispose();
                }
                catch
                { }
            }
            lock (m_Lock)
            {
                m_Instances.Clear();
            }
        }
    }
}
