/*
 * Binds to the one shared ranking view model and asks it to fetch the list each time a new window
 * loads.
 */
using System.Windows;
using SolvoZa.AnswerMachine.ViewModel;

namespace SolvoZa.AnswerMachine.View
{
    /// <summary>
    /// 排行榜窗口：每次打开时重新获取排行榜
    /// </summary>
    internal partial class RankingListWindow : Window
    {
        public RankingListWindow()
        {
            InitializeComponent();
            DataContext = VMLocator.VMRankingList;
            Loaded += (sender, e) => VMLocator.VMRankingList.GetRankingList();
        }
    }
}
