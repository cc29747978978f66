// Replacement for the maker's SinSam.Lib.WPF (not served): see README, "Stand-ins".
// The Miniblink browser is a renderer and is not rebuilt: there is no script engine here.
using System;
using System.Collections.Concurrent;

namespace SinSam.Lib.WPF.Toolkits
{
    /// <summary>
    /// Runs script in the page.
    /// </summary>
    public interface IJsHandler
    {
        JsValue RunJS(string script);
    }

    /// <summary>
    /// A value of the page's script, and the functions the program binds for the page to call.
    /// With no script engine here, no page calls a bound function, so a call has no arguments and
    /// the values handed back to the page are 0 (undefined).
    /// </summary>
    public class JsValue
    {
        private static readonly ConcurrentDictionary<string, Func<IntPtr, IntPtr, long>> m_Functions = new ConcurrentDictionary<string, Func<IntPtr, IntPtr, long>>();

        private readonly object m_Value;

        public JsValue(object value, IntPtr jsExecState)
        {
            m_Value = value;
            JsExecState = jsExecState;
        }

        /// <summary>
        /// The script state the value belongs to.
        /// </summary>
        public IntPtr JsExecState { get; }

        /// <summary>
        /// Makes the function callable from the page as window.name, taking argCount arguments.
        /// </summary>
        public static void BindFunction(string name, Func<IntPtr, IntPtr, long> function, int argCount = 0)
        {
            m_Functions[name] = function;
        }

        public static int ArgCount(IntPtr es)
        {
            return 0;
        }

        public static JsValue Arg(IntPtr es, int index)
        {
            return new JsValue(null, es);
        }

        public static long UndefinedValue()
        {
            return 0;
        }

        public static long TrueValue()
        {
            return 0;
        }

        public static long FalseValue()
        {
            return 0;
        }

        public static long StringValue(IntPtr es, string value)
        {
            return 0;
        }

        /// <summary>
        /// True for the boolean true only.
        /// </summary>
        public bool ToBoolean(IntPtr es)
        {
            return m_Value is bool value && value;
        }

        public int ToInt32(IntPtr es)
        {
            return Convert.ToInt32(m_Value ?? 0);
        }

        public string ToString(IntPtr es)
        {
            return m_Value?.ToString();
        }
    }
}
