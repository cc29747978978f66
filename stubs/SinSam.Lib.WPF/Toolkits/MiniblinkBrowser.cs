// Replacement for the maker's SinSam.Lib.WPF (not served): see README, "Stand-ins".
// Plain stand-in for the Miniblink browser, a renderer: it shows no page and runs no script. It
// hosts an empty Windows Forms control as Core and runs the loaded and document-ready commands,
// so that the program's code around the browser runs.
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Input;

namespace SinSam.Lib.WPF.Toolkits
{
    public class BrowserLoadedRoutedEventArgs : RoutedEventArgs
    {
        public BrowserLoadedRoutedEventArgs(IJsHandler jsHandler)
        {
            JsHandler = jsHandler;
        }

        public IJsHandler JsHandler { get; }
    }

    public class DocumentReadyRoutedEventArgs : RoutedEventArgs
    {
        public DocumentReadyRoutedEventArgs(IJsHandler jsHandler)
        {
            JsHandler = jsHandler;
        }

        public IJsHandler JsHandler { get; }
    }

    public class MiniblinkBrowser : WindowsFormsHost
    {
        public static readonly DependencyProperty BrowserLoadedCommandProperty = DependencyProperty.Register(
            nameof(BrowserLoadedCommand), typeof(ICommand), typeof(MiniblinkBrowser));

        public static readonly DependencyProperty DocumentReadyCommandProperty = DependencyProperty.Register(
            nameof(DocumentReadyCommand), typeof(ICommand), typeof(MiniblinkBrowser));

        private readonly IJsHandler m_JsHandler = new NoScriptJsHandler();
        private string m_Path;

        public MiniblinkBrowser()
        {
            Core = new Control();
            Child = Core;
            Core.HandleCreated += (sender, e) => BrowserLoadedCommand?.Execute(new BrowserLoadedRoutedEventArgs(m_JsHandler));
        }

        /// <summary>
        /// Runs with BrowserLoadedRoutedEventArgs once the browser's window exists.
        /// </summary>
        public ICommand BrowserLoadedCommand
        {
            get { return (ICommand)GetValue(BrowserLoadedCommandProperty); }
            set { SetValue(BrowserLoadedCommandProperty, value); }
        }

        /// <summary>
        /// Runs with DocumentReadyRoutedEventArgs after each page that Path opens.
        /// </summary>
        public ICommand DocumentReadyCommand
        {
            get { return (ICommand)GetValue(DocumentReadyCommandProperty); }
            set { SetValue(DocumentReadyCommandProperty, value); }
        }

        /// <summary>
        /// The browser's window.
        /// </summary>
        public Control Core { get; }

        /// <summary>
        /// The page's address; setting it opens the page.
        /// </summary>
        public string Path
        {
            get { return m_Path; }
            set
            {
                m_Path = value;
                Dispatcher.BeginInvoke(new Action(() => DocumentReadyCommand?.Execute(new DocumentReadyRoutedEventArgs(m_JsHandler))));
            }
        }

        private class NoScriptJsHandler : IJsHandler
        {
            public JsValue RunJS(string script)
            {
                return new JsValue(null, IntPtr.Zero);
            }
        }
    }
}
