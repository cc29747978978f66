/*
 * Keeps the `answers` list and the shared VMSetQuestion in step in both directions. A change to
 * the question kind, option count or answers in the view model rebuilds the list through
 * ShowAnswers. A selection by the user is written back through SaveAnswers. m_IsUpdating stops
 * each direction from triggering the other.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SolvoZa.AnswerMachine.ViewModel;

namespace SolvoZa.AnswerMachine.View
{
    /// <summary>
    /// 设置题目窗口：正确答案从 GetAllOptions 列出的选项中选择
    /// </summary>
    internal partial class SetQuestionWindow : Window
    {
        private readonly VMSetQuestion m_ViewModel = VMLocator.VMSetQuestion;

        /// <summary>
        /// Set while the list and the view model are brought in line, so neither echoes the other.
        /// </summary>
        private bool m_IsUpdating;

        public SetQuestionWindow()
        {
            InitializeComponent();
            DataContext = m_ViewModel;
            m_ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            // The view model lives as long as the process, so the handler is removed on close;
            // otherwise closed windows would stay referenced and keep reacting.
            Closed += (sender, e) => m_ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            ShowAnswers();
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Ignores the notifications raised by this window's own writes in SaveAnswers.
            if (m_IsUpdating)
            {
                return;
            }
            if (e.PropertyName == nameof(VMSetQuestion.IsJudgment) || e.PropertyName == nameof(VMSetQuestion.SelectionNum) ||
                e.PropertyName == nameof(VMSetQuestion.CorrectAnswers) || e.PropertyName == nameof(VMSetQuestion.CorrectAnswer))
            {
                ShowAnswers();
            }
        }

        /// <summary>
        /// 列出选项并选中已设置的正确答案；不在选项中的答案随之去掉
        /// </summary>
        private void ShowAnswers()
        {
            m_IsUpdating = true;
            answers.SelectionMode = m_ViewModel.IsJudgment ? SelectionMode.Single : SelectionMode.Multiple;
            answers.ItemsSource = m_ViewModel.GetAllOptions();
            if (m_ViewModel.IsJudgment)
            {
                answers.SelectedItem = m_ViewModel.CorrectAnswer == null ? null : (m_ViewModel.CorrectAnswer == true ? "√" : "×");
            }
            else
            {
                // Keeps only answers that are still options: with answers A and D and options now
                // A to C, only A is selected.
                foreach (string option in m_ViewModel.CorrectAnswers.Where(answers.Items.Contains))
                {
                    answers.SelectedItems.Add(option);
                }
            }
            m_IsUpdating = false;
            // Writes the pruned selection back. In the example above CorrectAnswers becomes ["A"],
            // and the notification this raises is ignored because SaveAnswers sets the flag.
            SaveAnswers();
        }

        /// <summary>
        /// 选中的答案写回视图模型，选择题按选项顺序
        /// </summary>
        private void SaveAnswers()
        {
            m_IsUpdating = true;
            if (m_ViewModel.IsJudgment)
            {
                // "√" gives true, "×" gives false, and no selection gives null.
                m_ViewModel.CorrectAnswer = answers.SelectedItem == null ? (bool?)null : "√".Equals(answers.SelectedItem);
            }
            else
            {
                // Follows the list's order, not the click order: choosing C and then A saves ["A",
                // "C"].
                m_ViewModel.CorrectAnswers = answers.Items.Cast<string>().Where(answers.SelectedItems.Contains).ToList();
            }
            m_IsUpdating = false;
        }

        private void Answers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes made while ShowAnswers fills the list are skipped; ShowAnswers
            // saves once at its end.
            if (!m_IsUpdating)
            {
                SaveAnswers();
            }
        }
    }
}
