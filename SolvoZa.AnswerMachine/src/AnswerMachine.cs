/*
 * Keeps the settings and callbacks the host supplies (interface address, ids, logger,
 * connected-uid source) in static properties for the rest of the answer machine. An instance opens
 * the question-setting and ranking windows, keeping at most one of each and reusing it while it is
 * open. Once a question is created, an "AnswerStatus" message closes the question window on the UI
 * thread. ShowToast shows a two-second notice on either window, found by name. RunLogFatal and
 * RunGetUidList call the host's callbacks and still work when those are not set.
 */
using MvvmTool;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SolvoZa.AnswerMachine.Interface;
using SolvoZa.AnswerMachine.View;
using SolvoZa.AnswerMachine.ViewModel;

namespace SolvoZa.AnswerMachine
{
    /// <summary>
    /// 答题器：主程序设置好参数和回调后创建一个实例，由它打开设置题目窗口和排行榜窗口
    /// </summary>
    public class AnswerMachine
    {
        /// <summary>
        /// 接口地址，以 "/" 结尾
        /// </summary>
        public static string Url { get; set; }

        /// <summary>
        /// 话题ID
        /// </summary>
        public static string TopicId { get; set; }

        /// <summary>
        /// 老师ID
        /// </summary>
        public static long TeacherId { get; set; }

        /// <summary>
        /// 直播间ID
        /// </summary>
        public static string LiveRoomId { get; set; }

        /// <summary>
        /// 最近创建的题目ID
        /// </summary>
        public static int QuestionId { get; set; }

        /// <summary>
        /// 主程序的异常日志
        /// </summary>
        public static Action<Exception, string> LogFatal { get; set; }

        /// <summary>
        /// 主程序提供的已连接学生的 uid
        /// </summary>
        public static Func<List<int>> GetUidList { get; set; }

        /// <summary>
        /// 设置题目窗口中当前设置的题目
        /// </summary>
        public static IQuestionData QuestionData => VMLocator.VMSetQuestion;

        /// <summary>
        /// Holds the open window and is cleared by its Closed handler, so the next call makes a new
        /// window instead of showing a closed one, which WPF refuses to do.
        /// </summary>
        private SetQuestionWindow m_SetQuestionWindow;

        private RankingListWindow m_RankingListWindow;

        /// <summary>
        /// Receives "AnswerStatus", sent once a question is created. The host keeps the instance:
        /// the messenger holds it weakly.
        /// </summary>
        public AnswerMachine()
        {
            Messenger.Default.Register<string>(this, OnMessage);
        }

        /// <summary>
        /// 打开设置题目窗口
        /// </summary>
        public void ShowSetQuestionWindow()
        {
            // Runs on every call, also when the window is already open and only brought to the
            // front.
            VMLocator.VMSetQuestion.Init();
            if (m_SetQuestionWindow == null)
            {
                m_SetQuestionWindow = new SetQuestionWindow();
                // Clearing the field here is what lets a later ShowSetQuestionWindow create a
                // fresh window after the user closes this one.
                m_SetQuestionWindow.Closed += (sender, e) => m_SetQuestionWindow = null;
            }
            m_SetQuestionWindow.Show();
            // Activate brings an already open window to the front; Show alone would leave it
            // behind other windows.
            m_SetQuestionWindow.Activate();
        }

        /// <summary>
        /// 打开排行榜窗口
        /// </summary>
        public void ShowRankingListWindow()
        {
            if (m_RankingListWindow == null)
            {
                m_RankingListWindow = new RankingListWindow();
                // Same lifetime rule as the question window: closing it clears the field, and the
                // next call creates a new one.
                m_RankingListWindow.Closed += (sender, e) => m_RankingListWindow = null;
            }
            m_RankingListWindow.Show();
            m_RankingListWindow.Activate();
        }

        private void OnMessage(string message)
        {
            // 题目创建成功，关闭设置题目窗口
            if (message == "AnswerStatus")
            {
                // The close is queued on the application's dispatcher so it runs on the UI thread;
                // with no application, or with the window already closed, nothing happens.
                Application.Current?.Dispatcher.BeginInvoke(new Action(() => m_SetQuestionWindow?.Close()));
            }
        }

        /// <summary>
        /// 在名为 windowName 的窗口上显示提示，两秒后隐藏
        /// </summary>
        /// <param name="text">提示文本</param>
        /// <param name="windowName">窗口名：setQuestionWindow 或 rankingListWindow</param>
        public static void ShowToast(string text, string windowName)
        {
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Matches the Name given to the window itself, and takes the first such window of
                // the application.
                Window window = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.Name == windowName);
                // Without such a window, or without a TextBlock named "toast" in it, the notice is
                // silently dropped.
                if (!(window?.FindName("toast") is TextBlock toast))
                {
                    return;
                }
                toast.Text = text;
                toast.Visibility = Visibility.Visible;
                // Each call starts its own timer, which stops itself on its first tick so it hides
                // the notice only once.
                var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
                timer.Tick += (sender, e) =>
                {
                    timer.Stop();
                    toast.Visibility = Visibility.Collapsed;
                };
                timer.Start();
            }));
        }

        /// <summary>
        /// 记录异常到主程序
        /// </summary>
        public static void RunLogFatal(Exception ex, string title)
        {
            // With no logger from the host, the exception is dropped.
            LogFatal?.Invoke(ex, title);
        }

        /// <summary>
        /// 获取已连接学生的 uid；主程序未提供时为空
        /// </summary>
        public static List<int> RunGetUidList()
        {
            // Never returns null: a missing callback, or a callback returning null, gives an empty
            // list.
            return GetUidList?.Invoke() ?? new List<int>();
        }
    }
}
