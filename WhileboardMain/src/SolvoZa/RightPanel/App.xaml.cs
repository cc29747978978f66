using Newtonsoft.Json;
using SinSam.Lib.WPF.Helpers;
using System.Windows;
using WhileboardMain.Helpers;
using WhileboardMain.ViewModels;

namespace SolvoZa.RightPanel {
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application {
        /// <summary>
        /// Started by SolvoZa.Startup.exe as: SolvoZa.RightPanel.exe "SolvoZa.RightPanel.exe" "argument file";
        /// the argument file holds the VMUserInfo JSON and is deleted once read.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e) {
            base.OnStartup(e);
            LibHelper.Logger = LoggerHelper.Instance;
            string json = e.Args.Length > 1 ? GambitMainHelper.Instance.ReadArgument(e.Args[1]) : "";
            VMLocator.VMUserInfo = JsonConvert.DeserializeObject<VMUserInfo>(json) ?? new VMUserInfo();
            new MainWindow().Show();
        }

        /// <summary>
        /// The main window stays open until the session or the application ends.
        /// </summary>
        protected override void OnSessionEnding(SessionEndingCancelEventArgs e) {
            Helper.IsShuttingDown = true;
            base.OnSessionEnding(e);
        }

        protected override void OnExit(ExitEventArgs e) {
            Helper.IsShuttingDown = true;
            SingletonInstances.ClearUp();
            base.OnExit(e);
        }
    }
}
