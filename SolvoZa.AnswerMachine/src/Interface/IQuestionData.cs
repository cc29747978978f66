using System.Collections.Generic;

namespace SolvoZa.AnswerMachine.Interface
{
    /// <summary>
    /// 当前设置的题目
    /// </summary>
    public interface IQuestionData
    {
        /// <summary>
        /// 获取正确答案
        /// </summary>
        /// <returns>选择题为逗号分隔的选项，如 "A,C"；判断题为 "√" 或 "×"</returns>
        string GetCorrectAnswer();

        /// <summary>
        /// 获取题目类型
        /// </summary>
        /// <returns>1：单选，2：多选，3：判断</returns>
        int GetQuestionType();

        /// <summary>
        /// 获取全部选项
        /// </summary>
        /// <returns>选择题为 A 起的字母，判断题为 "√"、"×"</returns>
        List<string> GetAllOptions();
    }
}
