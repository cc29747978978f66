/*
 * Hosts a Miniblink browser page and connects it to native code: when the browser loads, native
 * callbacks are bound as JavaScript functions. Through them the page reads user info, sends text
 * to a WebSocket or a named pipe, and requests images. Images from Ctrl+V, drag-drop or a file
 * dialog go through ClipboardImageQueue, and the resulting base64 text is pushed back into the
 * page through pasteImage. m_IsSendImage is set when that push happens and cleared by EndSendImage
 * or by the tip callback. A named pipe server, started at SourceInitialized, takes show, hide,
 * position and disable commands and sends startup, tip, preview, count and click notifications.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SinSam.Lib.WPF.Helpers;
using SinSam.Lib.WPF.Toolkits;
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Interop;
using System.Diagnostics;
using System.Windows.Input;
using WhileboardMain.Helpers;
using WhileboardMain.Models;
using System.Windows.Controls;
using System.Windows.Threading;
using WhileboardMain.ViewModels;
using System.Collections.Specialized;
using Forms = System.Windows.Forms;
using System.Runtime.CompilerServices;
using Clipboard = System.Windows.Clipboard;

namespace SolvoZa.RightPanel {
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window {

        /// <summary>
        /// 用于防止反复点击
        /// </summary>
        private bool m_IsClicked = false;
        /// <summary>
        /// 网页端方法
        /// </summary>
        private IJsHandler m_JsHandler = null;
        /// <summary>
        /// 弹幕是否正在发送
        /// </summary>
        private volatile bool m_IsSendImage = false;
        /// <summary>
        /// Started on each browser load and ticking every 500 ms; each effective tick collapses a
        /// visible window and reshows it through ActiveWindow, and after eight such ticks the timer
        /// unhooks itself and is set to null, so later loads no longer start it.
        /// </summary>
        private DispatcherTimer m_InvalidateTimer = null;
        /// <summary>
        /// Incremented in the tick's finally block even when a tick throws; ticks run while it is 0
        /// to 7, and the tick that sees 8 stops the timer.
        /// </summary>
        private uint m_InvalidateTimerCount = 0;
        /// <summary>
        /// 预览弹幕中图片
        /// </summary>
        private static Func<IntPtr, IntPtr, Int64> m_ShowImageAction = null;
        /// <summary>
        /// 显示用户信息
        /// </summary>
        private static Func<IntPtr, IntPtr, Int64> m_GetUserInfoAction = null;
        /// <summary>
        /// 获取粘贴弹幕是否有需要上传的图片
        /// </summary>
        private static Func<IntPtr, IntPtr, Int64> m_GetBase64ImageAction = null;
        /// <summary>
        /// 图片上传完毕时
        /// </summary>
        static Func<IntPtr, IntPtr, Int64> m_EndSendImageAction = null;
        /// <summary>
        /// 设置配置
        /// </summary>
        private static Func<IntPtr, IntPtr, Int64> m_SetSettingsAction = null;
        /// <summary>
        /// 选择图片
        /// </summary>
        private static Func<IntPtr, IntPtr, Int64> m_ShowImageDialogAction = null;
        /// <summary>
        /// Like the other static delegate fields, this is filled on the first browser load and
        /// reused afterwards, so every later binding passes the same delegate, tied to the window
        /// instance that first created it.
        /// </summary>
        private static Func<IntPtr, IntPtr, Int64> m_SetNewCount = null;
        private static Func<IntPtr, IntPtr, Int64> m_SocketSendMessageAction = null;
        /// <summary>
        /// Npc
        /// </summary>
        private MessageSettings m_MessageSettings = null;
        /// <summary>
        /// The setter is Synchronized, so writes lock on this window instance; reads go through the
        /// getter without that lock.
        /// </summary>
        public MessageSettings MessageSettings {
            get => m_MessageSettings;
            [MethodImpl(MethodImplOptions.Synchronized)]
            private set { m_MessageSettings = value; }
        }
        private RelayCommand<BrowserLoadedRoutedEventArgs> m_BrowserLoadedCommand = null;
        public RelayCommand<BrowserLoadedRoutedEventArgs> BrowserLoadedCommand {
            get {
                // The command object is created once, but its body runs on every browser load: it
                // stores the JS handler, restarts the timer if it still exists, and binds all
                // callbacks under the names the page calls.
                return m_BrowserLoadedCommand ?? (m_BrowserLoadedCommand = new RelayCommand<BrowserLoadedRoutedEventArgs>(arg => {
                    m_JsHandler = arg.JsHandler;
                    m_InvalidateTimer?.Start();
                    JsValue.BindFunction("GetUserInfo", m_GetUserInfoAction = m_GetUserInfoAction ?? OnGetUserInfo);
                    JsValue.BindFunction("ShowImage", m_ShowImageAction = m_ShowImageAction ?? OnShowImage, 1);
                    JsValue.BindFunction("GetBase64Image", m_GetBase64ImageAction = m_GetBase64ImageAction ?? OnGetBase64Image);
                    JsValue.BindFunction("EndSendImage", m_EndSendImageAction = m_EndSendImageAction ?? OnEndSendImage);
                    // Npc
                    JsValue.BindFunction("SetMessageSettings", m_SetSettingsAction = m_SetSettingsAction ?? OnSetMessageSettings, 1);
                    // Npc
                    JsValue.BindFunction("ShowImageDialog", m_ShowImageDialogAction = m_ShowImageDialogAction ?? OnShowImageDialog);
                    JsValue.BindFunction("SocketSendMessage", m_SocketSendMessageAction = m_SocketSendMessageAction ?? OnSocketSendMessageAction, 1);
                    JsValue.BindFunction("SetNewCount", m_SetNewCount = m_SetNewCount ?? OnSetNewCount, 1);
                }, false));
            }
        }
        /// <summary>
        /// Runs whenever the page signals document ready, which may happen more than once, so each
        /// step here must tolerate repetition.
        /// </summary>
        private RelayCommand<DocumentReadyRoutedEventArgs> m_DocumentReadyCommand = null;
        public RelayCommand<DocumentReadyRoutedEventArgs> DocumentReadyCommand {
            get {
                return m_DocumentReadyCommand ?? (m_DocumentReadyCommand = new RelayCommand<DocumentReadyRoutedEventArgs>(arg => {
                    m_JsHandler = arg.JsHandler;
                    m_JsHandler?.RunJS("setWindowVisible(true)");
                    // Removing before adding keeps exactly one Ctrl+V subscription, even when the
                    // document becomes ready several times.
                    MiniblinkBrowser.Core.KeyDown -= Core_KeyDown;
                    MiniblinkBrowser.Core.KeyDown += Core_KeyDown;
                    // Only a window that is already visible is brought to the front; a collapsed
                    // window is left as it is.
                    if (Visibility == Visibility.Visible) {
                        ActiveWindow();
                    }
                }, false));
            }
        }
        /// <summary>
        /// Every drag over the browser is shown as a copy; nothing is filtered until the drop.
        /// </summary>
        private void Core_DragEnter(object sender, Forms.DragEventArgs e) {
            e.Effect = Forms.DragDropEffects.Copy;
        }
        private void Core_DragDrop(object sender, Forms.DragEventArgs e) {
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
                string[] paths = e.Data.GetData(DataFormats.FileDrop) as string[];
                if (paths.Length < 1) {
                    return;
                }
                // At most 100 dropped paths are passed on; dropping 250 files enqueues only the
                // first 100. Unlike PasteImage, this path does not check m_IsSendImage or the
                // queue length.
                int max = Math.Min(paths.Length, 100);
                StringCollection collection = new StringCollection();
                for (int i = 0; i < max; i++) {
                    collection.Add(paths[i]);
                }
                ClipboardImageQueue.Enqueue(collection, OnPasteImageCompleted, OnShowTip);
            }
        }
        /// <summary>
        /// 网页端调用，获取用户信息
        /// </summary>
        /// <param name="es"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        private Int64 OnGetUserInfo(IntPtr es, IntPtr param) {
            // The user fields are returned to the page synchronously as compact JSON text.
            JObject jobject = new JObject();
            jobject.Add("tpid", VMLocator.VMUserInfo.GambitId);
            jobject.Add("userid", VMLocator.VMUserInfo.UserId);
            jobject.Add("zbId", VMLocator.VMUserInfo.LiveRoomId);
            jobject.Add("nickname", VMLocator.VMUserInfo.NickName);
            jobject.Add("headimgurl", VMLocator.VMUserInfo.UserFace);
            jobject.Add("wsurl", VMLocator.VMUserInfo.InteractPageWSUrl);
            jobject.Add("signSrc", VMLocator.VMUserInfo.SignSrc);
            jobject.Add("userType", VMLocator.VMUserInfo.UserType);
            // Each call also posts a WebSocket start to the UI thread with the page's handler, so
            // the page's request for user info is what opens the socket. If no handler has been
            // stored yet, the start is skipped.
            UIHelper.BeginInvokeOnUI(() => {
                if (m_JsHandler == null) {
                    return;
                }
                Singleton<WebSocketHelper>.Instance.Start(VMLocator.VMUserInfo.InteractPageWSUrl, m_JsHandler);
            });
            return JsValue.StringValue(es, jobject.ToString(Formatting.None));
        }
        /// <summary>
        /// Called by the page with one argument, which is converted to Int32 and sent over the pipe
        /// as decimal text, e.g. 7 becomes "7". A call with no arguments does nothing.
        /// </summary>
        private Int64 OnSetNewCount(IntPtr es, IntPtr param) {
            if (JsValue.ArgCount(es) < 1) {
                return JsValue.UndefinedValue();
            }
            JsValue jsValue1 = JsValue.Arg(es, 0);
            var number = jsValue1.ToInt32(es);
            Singleton<MyNamedPipeServer>.Instance.Send((int)WhileboardMain.Enums.MessageType.SET_NEWCOOUNT, number.ToString());
            return JsValue.UndefinedValue();
        }
        /// <summary>
        /// Editor 弹幕上传完毕
        /// </summary>
        /// <param name="es"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        private Int64 OnEndSendImage(IntPtr es, IntPtr param) {
            // Clearing the flag lets PasteImage accept the next paste.
            m_IsSendImage = false;
            return JsValue.UndefinedValue();
        }
        /// <summary>
        /// 发送CMD命令
        /// </summary>
        /// <param name="es"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        private Int64 OnSocketSendMessageAction(IntPtr es, IntPtr param) {
            // Forwards the page's text to the WebSocket; a missing argument or a blank or
            // whitespace-only string is dropped.
            if (JsValue.ArgCount(es) < 1) {
                return JsValue.UndefinedValue();
            }
            JsValue jsValue = JsValue.Arg(es, 0);
            var msg = jsValue.ToString(es);
            if (string.IsNullOrWhiteSpace(msg)) {
                return JsValue.UndefinedValue();
            }
            Singleton<WebSocketHelper>.Instance.Send(msg);
            return JsValue.UndefinedValue();
        }
        /// <summary>
        /// 预览图片
        /// </summary>
        /// <param name="es"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        private long OnShowImage(IntPtr es, IntPtr param) {
            // Text from the page is relayed unchanged to the pipe peer for preview; blank text is
            // not sent.
            if (JsValue.ArgCount(es) < 1) {
                return JsValue.UndefinedValue();
            }
            JsValue jsValue = JsValue.Arg(es, 0);
            var msg = jsValue.ToString(es);
            if (string.IsNullOrWhiteSpace(msg)) {
                return JsValue.UndefinedValue();
            }
            Singleton<MyNamedPipeServer>.Instance.Send((int)WhileboardMain.Enums.MessageType.SHOW_IMAGE, msg);
            return JsValue.UndefinedValue();
        }
        /// <summary>
        /// 添加图片
        /// </summary>
        /// <param name="es"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        private Int64 OnShowImageDialog(IntPtr es, IntPtr param) {
            // The dialog is posted to the UI thread, so the page's call returns undefined at once.
            // The chosen file reaches the page later through OnPasteImageCompleted.
            UIHelper.BeginInvokeOnUI(() => {
                // 添加图片
                using (var dialog = new Forms.OpenFileDialog() {
                    Title = "选择图片",
                    Multiselect = false,
                    RestoreDirectory = true,
                    CheckPathExists = true,
                    CheckFileExists = true,
                    Filter = "图像文件(*.png *.jpg *.jpeg *.bmp *.gif)|*.png;*.jpg;*.jpeg;*.bmp;*.gif",
                }) {
                    if (dialog.ShowDialog() != Forms.DialogResult.OK) {
                        JsValue.UndefinedValue();
                        return;
                    }
                    // A single selected file enters the same queue as dropped files, with the same
                    // completion and tip callbacks.
                    ClipboardImageQueue.Enqueue(new StringCollection() { dialog.FileName }, OnPasteImageCompleted, OnShowTip);
                }
            });
            return JsValue.UndefinedValue();
        }
        public MainWindow() {
            InitializeComponent();
            MessageSettings = new MessageSettings();
            // The timer is only created here; BrowserLoadedCommand starts it.
            m_InvalidateTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(500) };
            m_InvalidateTimer.Tick += M_InvalidateTimer_Tick;
            this.Loaded += MainWindow_Loaded;
            this.Closing += MainWindow_Closing;
            this.SourceInitialized += MainWindow_SourceInitialized;
            this.IsVisibleChanged += MainWindow_IsVisibleChanged;
        }

        private void MainWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // The new value is captured before posting, so the page receives the state this event
            // reported, even if visibility changes again before the posted work runs.
            bool isVisible = (bool)e.NewValue;
            UIHelper.BeginInvokeOnUI(() => {
                if (m_JsHandler == null) {
                    return;
                }
                var bstr = isVisible ? "true" : "false";
                m_JsHandler.RunJS($"setWindowVisible({bstr})");
                Trace.WriteLine("M MainWindow_IsVisibleChanged:243" + bstr);
            });
        }

        private void M_InvalidateTimer_Tick(object sender, EventArgs e) {
            try {
                if (m_InvalidateTimerCount >= 8) {
                    m_InvalidateTimerCount = 0;
                    if (m_InvalidateTimer != null) {
                        m_InvalidateTimer.Tick -= M_InvalidateTimer_Tick;
                        m_InvalidateTimer.Stop();
                        m_InvalidateTimer = null;
                    }
                    return;
                }
                if (Visibility == Visibility.Visible) {
                    Visibility = Visibility.Collapsed;
                    ActiveWindow();
                }
            }
            catch {
            }
            finally {
                m_InvalidateTimerCount++;
            }
        }
        /// <summary>
        /// 延迟处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindow_SourceInitialized(object sender, EventArgs e) {
            // Unsubscribing makes this run once. The window handle exists at this point, so its
            // HwndSource can be switched to software rendering.
            this.SourceInitialized -= MainWindow_SourceInitialized;
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            source.CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
            // Incoming messages are read on NamedPipeServerName, and outgoing Send calls target
            // NamedPipeClientName; VMLocator.VMUserInfo must already be set when this runs.
            Singleton<MyNamedPipeServer>.Instance.Listen(VMLocator.VMUserInfo.NamedPipeServerName, OnServerReceive);
            Singleton<MyNamedPipeServer>.Instance.SetServerName(VMLocator.VMUserInfo.NamedPipeClientName);
        }
        private void MainWindow_Closing(object sender, CancelEventArgs e) {
            // Closing is cancelled unless the application is shutting down, so the window survives
            // user close attempts; its handlers are removed and the socket disposed only on a real
            // shutdown.
            e.Cancel = !Helper.IsShuttingDown;
            if (!e.Cancel) {
                // Only on a real shutdown are the window and browser handlers detached, so a
                // cancelled close leaves every subscription in place.
                this.IsVisibleChanged -= MainWindow_IsVisibleChanged;
                MiniblinkBrowser.Core.DragEnter -= Core_DragEnter;
                MiniblinkBrowser.Core.DragDrop -= Core_DragDrop;
                MiniblinkBrowser.Core.KeyDown -= Core_KeyDown;
                // ws 关闭
                Singleton<WebSocketHelper>.Instance.Dispose();
            }
        }
        /// <summary>
        /// 所有组件加载后提取数据等
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e) {
            // Runs once: it points the browser at InteractPage and hooks mouse and drag events.
            // Keyboard handling is hooked later, in DocumentReadyCommand.
            this.Loaded -= MainWindow_Loaded;
            MiniblinkBrowser.Path = VMLocator.VMUserInfo.InteractPage;
            EnvironmentStatisticsHelper.Init();
            MiniblinkBrowser.Core.MouseDown += Core_MouseDown;
            MiniblinkBrowser.Core.AllowDrop = true;
            MiniblinkBrowser.Core.DragEnter += Core_DragEnter;
            MiniblinkBrowser.Core.DragDrop += Core_DragDrop;
            JObject jObject = new JObject();
            // The native window handle is sent as a 64-bit integer in the STARTUP message, so the
            // pipe peer can identify this window.
            jObject.Add("MainHwnd", new WindowInteropHelper(this).Handle.ToInt64());
            Singleton<MyNamedPipeServer>.Instance.Send((int)WhileboardMain.Enums.MessageType.STARTUP, jObject);
        }
        /// <summary>
        /// 监听快捷键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Core_KeyDown(object sender, Forms.KeyEventArgs e) {
            // Ctrl+V pressed inside the browser triggers an image paste; the boolean result is
            // ignored here.
            if (e.Control && e.KeyCode == Forms.Keys.V) {
                PasteImage();
            }
        }
        /// <summary>
        /// 图片上传
        /// </summary>
        /// <returns></returns>
        private bool PasteImage() {
            // A new paste is accepted only when no upload is in progress and the queue is empty;
            // otherwise it returns false. A clipboard bitmap wins over a file list when both are
            // present.
            if (!m_IsSendImage && ClipboardImageQueue.Count < 1) {
                if (Clipboard.ContainsImage()) {
                    // A bitmap is queued without a tip callback, so for this path only
                    // EndSendImage clears m_IsSendImage.
                    ClipboardImageQueue.Enqueue(Clipboard.GetImage(), OnPasteImageCompleted);
                    return true;
                }
                else if (Clipboard.ContainsFileDropList()) {
                    ClipboardImageQueue.Enqueue(Clipboard.GetFileDropList(), OnPasteImageCompleted, OnShowTip);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// The busy flag is cleared before the empty check, so even an empty tip ends the upload
        /// state; a non-empty tip is relayed over the pipe.
        /// </summary>
        private void OnShowTip(string tip) {
            m_IsSendImage = false;
            if (string.IsNullOrEmpty(tip)) {
                return;
            }
            Singleton<MyNamedPipeServer>.Instance.Send((int)WhileboardMain.Enums.MessageType.SHOW_TIP, tip);
        }
        /// <summary>
        /// NPC 菜单的配置
        /// </summary>
        /// <param name="es"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public Int64 OnSetMessageSettings(IntPtr es, IntPtr param) {
            // The first argument is parsed as MessageSettings JSON. A "null" literal deserializes
            // to null and leaves the current settings unchanged. Invalid JSON makes
            // DeserializeObject throw before the property is touched.
            if (JsValue.ArgCount(es) < 1) {
                return JsValue.UndefinedValue();
            }
            JsValue jsValue = JsValue.Arg(es, 0);
            var jsonstr = jsValue.ToString(es);
            var settings = JsonConvert.DeserializeObject<MessageSettings>(jsonstr);
            if (settings != null) {
                this.MessageSettings = settings;
            }
            return JsValue.UndefinedValue();
        }
        /// <summary>
        /// 获取Base64Image
        /// </summary>
        /// <param name="es"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public Int64 OnGetBase64Image(IntPtr es, IntPtr param) {
            // Returns at once whether a paste was queued; the image itself arrives later through
            // pasteImage.
            return PasteImage() ? JsValue.TrueValue() : JsValue.FalseValue();
        }
        /// <summary>
        /// 发送
        /// </summary>
        /// <param name="base64String"></param>
        private void OnPasteImageCompleted(string base64String) {
            // The handler is checked once before the synchronous UI invoke and again inside it, on
            // the thread that uses it.
            if (m_JsHandler == null) {
                return;
            }
            UIHelper.InvokeOnUI(() => {
                if (m_JsHandler == null) {
                    return;
                }
                // The busy flag is raised just before the image reaches the page, and stays raised
                // until EndSendImage or OnShowTip clears it.
                m_IsSendImage = true;
                // The base64 text is placed inside a single-quoted JavaScript string literal in
                // the pasteImage call.
                m_JsHandler.RunJS($"pasteImage('{base64String}')");
            });
        }
        /// <summary>
        /// 点击 Miniblink 浏览器控件内部事件,点击焦点位置一致
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Core_MouseDown(object sender, Forms.MouseEventArgs e) {
            // The flag is set and cleared within this one synchronous call, so it only blocks a
            // nested call while Send is running.
            if (m_IsClicked) {
                return;
            }
            // Only clicks that include the left button are reported; exceptions from Send are
            // swallowed.
            if ((e.Button & Forms.MouseButtons.Left) != Forms.MouseButtons.Left) {
                return;
            }
            try {
                m_IsClicked = true;
                Singleton<MyNamedPipeServer>.Instance.Send((int)WhileboardMain.Enums.MessageType.NPC_WATERMARK_CLICK, "");
            }
            catch {
            }
            finally {
                m_IsClicked = false;
            }
        }
        /// <summary>
        /// The window becomes topmost, restored and visible, then is activated. Topmost is turned
        /// off only in posted UI work, so it briefly sits above other windows, and the browser is
        /// repainted.
        /// </summary>
        private void ActiveWindow() {
            Topmost = true;
            WindowState = WindowState.Normal;
            Visibility = Visibility.Visible;
            UIHelper.BeginInvokeOnUI(() => {
                Topmost = false;
                MiniblinkBrowser?.Core?.Invalidate();
            });
            this.Activate();
        }
        /// <summary>
        /// 与npc通信接受参数
        /// </summary>
        /// <param name="type"></param>
        /// <param name="msg"></param>
        private void OnServerReceive(int type, string msg) {
            // Pipe messages are run synchronously on the UI thread; types not listed below are
            // ignored.
            UIHelper.InvokeOnUI(() => {
                switch (type) {
                    case ((int)WhileboardMain.Enums.MessageType.SETPOSTION):
                        // Nudging the width by one pixel and back forces a layout pass, e.g. 300
                        // to 301 to 300.
                        var toggleWidth = (int)ActualWidth;
                        this.Width = toggleWidth + 1;
                        this.Width = toggleWidth;
                        m_JsHandler?.RunJS("setWindowVisible(true)");
                        Trace.WriteLine("M OnServerReceive:417" + true);
                        break;
                    case ((int)WhileboardMain.Enums.MessageType.SHOW):
                        WindowState = WindowState.Normal;
                        Visibility = Visibility.Visible;
                        if (MiniblinkBrowser.Core != null)
                            MiniblinkBrowser.Core.Visible = true;
                        MiniblinkBrowser?.Core?.Invalidate();
                        m_JsHandler?.RunJS("setWindowVisible(true)");
                        Trace.WriteLine("M OnServerReceive:427" + true);
                        break;
                    // HIDE only informs the page; the window's own visibility is left as it is.
                    case ((int)WhileboardMain.Enums.MessageType.HIDE):
                        m_JsHandler?.RunJS("setWindowVisible(false)");
                        Trace.WriteLine("M OnServerReceive:437" + false);
                        break;
                    case ((int)WhileboardMain.Enums.MessageType.DISABLE):
                        // The message text must be "true" or "false", in any letter case; any
                        // other text makes bool.Parse throw inside the UI invoke.
                        MiniblinkBrowser.Core.Enabled = bool.Parse(msg);
                        break;
                }
            });
        }
    }
}
