/*
 * Holds the process-wide VMUserInfo; only this assembly can set it, and static Synchronized
 * setting locks on the type.
 */
using System.Runtime.CompilerServices;

namespace WhileboardMain.ViewModels {
    public static class VMLocator {
        private static VMUserInfo m_VMUserInfo = null;
        public static VMUserInfo VMUserInfo {
            get => m_VMUserInfo;
            [MethodImpl(MethodImplOptions.Synchronized)]
            internal set { m_VMUserInfo = value; }
        }
    }
}
