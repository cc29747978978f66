/*
 * Base for bindable models. A property passes its backing field to Set, which stores the value and
 * raises PropertyChanged under the calling property's name, filled in by CallerMemberName. The
 * event is raised only when the value differs under the type's default equality.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SolvoZa.Login.Util
{
    /// <summary>
    /// 绑定到界面的模型的基类，属性变化时通知界面
    /// </summary>
    class NotifyBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 设置字段：值有变化时，为调用的属性触发 PropertyChanged
        /// </summary>
        /// <param name="field">属性的字段</param>
        /// <param name="value">新值</param>
        /// <param name="propertyName">属性名，默认为调用的属性</param>
        protected void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Equal values, two nulls included, return early, so bound views are not refreshed
            // when nothing changed.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
