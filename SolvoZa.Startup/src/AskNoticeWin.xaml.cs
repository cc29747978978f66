/*
 * A modal prompt window: a caller constructs it with a title, message and confirm caption, calls
 * ShowDialog, then reads DialogResult, which the cancel handler sets to false and the confirm
 * handler to true. The texts and button brushes are held in dependency properties, so assignments
 * from the constructor or a caller raise WPF property-change notifications. The cancel caption is
 * never set here, so it stays null unless a caller assigns it.
 */
using System.Windows;
using System.Windows.Media;

namespace SolvoZa.Startup
{
    /// <summary>
    /// 询问窗口 交互逻辑.xaml
    /// </summary>
    public partial class AskNoticeWin : Window
    {
        /// <summary>
        /// Registered without metadata, so the value is null until the constructor assigns it; the
        /// other string properties below follow the same pattern.
        /// </summary>
        public static readonly DependencyProperty NoticeTitleProperty = DependencyProperty.Register(
            nameof(NoticeTitle),
            typeof(string),
            typeof(Window)
            );
        public string NoticeTitle
        {
            get { return (string)GetValue(NoticeTitleProperty); }
            set { SetValue(NoticeTitleProperty, value); }
        }

        public static readonly DependencyProperty NoticeWordProperty = DependencyProperty.Register(
            nameof(NoticeWord),
            typeof(string),
            typeof(Window)
            );
        public string NoticeWord
        {
            get { return (string)GetValue(NoticeWordProperty); }
            set { SetValue(NoticeWordProperty, value); }
        }

        public static readonly DependencyProperty CancelStrProperty = DependencyProperty.Register(
            nameof(CancelStr),
            typeof(string),
            typeof(Window)
            );
        public string CancelStr
        {
            get { return (string)GetValue(CancelStrProperty); }
            set { SetValue(CancelStrProperty, value); }
        }

        public static readonly DependencyProperty SureStrProperty = DependencyProperty.Register(
            nameof(SureStr),
            typeof(string),
            typeof(Window)
            );
        public string SureStr
        {
            get { return (string)GetValue(SureStrProperty); }
            set { SetValue(SureStrProperty, value); }
        }

        /// <summary>
        /// Each brush default is one SolidColorBrush created when the type initializes and shared
        /// by every window that leaves the property unset; the cancel fill defaults to RGB
        /// 245,247,240 and the confirm fill to RGB 0,108,255.
        /// </summary>
        public static readonly DependencyProperty CancelBrushProperty = DependencyProperty.Register(
            nameof(CancelBrush),
            typeof(SolidColorBrush),
            typeof(Window),
            new PropertyMetadata(new SolidColorBrush(Color.FromRgb(245, 247, 240)))
            );
        public SolidColorBrush CancelBrush
        {
            get { return (SolidColorBrush)GetValue(CancelBrushProperty); }
            set { SetValue(CancelBrushProperty, value); }
        }

        public static readonly DependencyProperty CancelBorderBrushProperty = DependencyProperty.Register(
            nameof(CancelBorderBrush),
            typeof(SolidColorBrush),
            typeof(Window),
            new PropertyMetadata(new SolidColorBrush(Color.FromRgb(237, 239, 250)))
            );
        public SolidColorBrush CancelBorderBrush
        {
            get { return (SolidColorBrush)GetValue(CancelBorderBrushProperty); }
            set { SetValue(CancelBorderBrushProperty, value); }
        }

        public static readonly DependencyProperty SureBrushProperty = DependencyProperty.Register(
            nameof(SureBrush),
            typeof(SolidColorBrush),
            typeof(Window),
            new PropertyMetadata(new SolidColorBrush(Color.FromRgb(0, 108, 255)))
            );
        public SolidColorBrush SureBrush
        {
            get { return (SolidColorBrush)GetValue(SureBrushProperty); }
            set { SetValue(SureBrushProperty, value); }
        }

        /// <summary>
        /// Plain field rather than a dependency property, so changing it raises no change
        /// notification.
        /// </summary>
        public Color BackColor = Colors.Transparent;

        /// <summary>
        /// InitializeComponent runs before the assignments so the window's content exists when the
        /// three properties are set; the message defaults to an empty string.
        /// </summary>
        public AskNoticeWin(string title = "温馨提示", string noticeWord = "", string sure = "确定")
        {
            InitializeComponent();

            NoticeTitle = title;
            NoticeWord = noticeWord;
            SureStr = sure;
        }

        private void Button_Click_Cancel(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes ShowDialog
            // return this value; on a window opened with Show it throws InvalidOperationException.
            DialogResult = false;
        }

        private void Button_Click_Sure(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
