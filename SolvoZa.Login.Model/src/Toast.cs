/*
 * Holds the text and visibility of a bindable toast message, both assigned through NotifyBase's
 * Set. Show makes non-empty text visible and, when auto-closing, starts a lazily created
 * DispatcherTimer whose first tick stops it and hides the toast after two seconds. Otherwise Show
 * stops any running timer and keeps the toast shown until Hide is called.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using SolvoZa.Login.Util;

namespace SolvoZa.Login.Model
{
    class Toast : NotifyBase
    {
        // 计时器
        DispatcherTimer timer;

        Visibility visibility = Visibility.Collapsed;

        /// <summary>
        /// 窗口显示状态
        /// </summary>
        public Visibility Visibility
        {
            get => visibility;

            set => Set(ref visibility, value);
        }

        string text;
        /// <summary>
        /// 显示的消息
        /// </summary>
        public string Text
        {
            get => text;

            set => Set(ref text, value);
        }

        /// <summary>
        /// 显示
        /// </summary>
        /// <param name="text">显示的文本</param>
        /// <param name="autoClose">是否自动关闭</param>
        public void Show(string text, bool autoClose = true)
        {
            Text = text;
            // Null or empty text only updates Text and leaves the current visibility as it was.
            if (!string.IsNullOrEmpty(text))
            {
                Visibility = Visibility.Visible;
            }

            if (autoClose)
            {
                // 初始化计数器
                if (timer == null)
                {
                    // The timer is created once and reused, so Timer_Tick is attached to Tick a
                    // single time.
                    timer = new DispatcherTimer
                    {
                        Interval = TimeSpan.FromMilliseconds(2000),
                    };

                    timer.Tick += Timer_Tick;
                }

                // 开启计数器
                timer.Start();
            }
            else
            {
                timer?.Stop();
                // In this branch the toast is made visible even when the text is null or empty,
                // unlike the auto-close branch.
                Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 隐藏
        /// </summary>
        public void Hide()
        {
            // 关闭窗口
            Visibility = Visibility.Collapsed;
            Text = null;
        }

        void Timer_Tick(object sender, EventArgs e)
        {
            // 激发一次后关闭计时器
            timer.Stop();
            Hide();
        }

        ~Toast()
        {
            timer?.Stop();
        }
    }
}
