/*
 * Backs the question-setup form. Bindable properties hold the question kind, text, student scope,
 * option count and correct answers, and StartAnswerQuestion turns them into a
 * CreateQuestionRequest. The command validates the answers, disables the start button and then
 * posts on a thread-pool task via Start. On a zero Code it records the new question id and sends
 * the "AnswerStatus" message; otherwise it shows a toast and re-enables the button. Init and Clear
 * reset the answers and the button, and GetCorrectAnswer, GetQuestionType and GetAllOptions
 * describe the current question for display.
 */
using MvvmTool;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using SolvoZa.AnswerMachine.Interface;
using SolvoZa.AnswerMachine.Model.Json;

namespace SolvoZa.AnswerMachine.ViewModel
{
    class VMSetQuestion : NotifyBase, IQuestionData
    {
        /// <summary>
        /// IsChoice starts true and IsJudgment false, and nothing here keeps them exclusive.
        /// Wherever both are read, IsJudgment decides the type and the options.
        /// </summary>
        private bool m_IsChoice = true;
        /// <summary>
        /// 是否选择题
        /// </summary>
        public bool IsChoice
        {
            get => m_IsChoice;
            set => Set(ref m_IsChoice, value);
        }

        private bool m_IsJudgment;
        /// <summary>
        /// 是否判断题
        /// </summary>
        public bool IsJudgment
        {
            get => m_IsJudgment;
            set => Set(ref m_IsJudgment, value);
        }

        private string m_QuestionText;
        /// <summary>
        /// 题目文本
        /// </summary>
        public string QuestionText
        {
            get => m_QuestionText;
            set => Set(ref m_QuestionText, value);
        }

        private bool m_IsAllStudent = true;
        /// <summary>
        /// 是否全部学生（与已连接学生互斥）
        /// </summary>
        public bool IsAllStudent
        {
            get => m_IsAllStudent;
            set => Set(ref m_IsAllStudent, value);
        }

        private bool m_IsConnectedStudent;
        /// <summary>
        /// 是否已连接学生
        /// </summary>
        public bool IsConnectedStudent
        {
            get => m_IsConnectedStudent;
            set => Set(ref m_IsConnectedStudent, value);
        }

        /// <summary>
        /// Option letters are generated upward from character code 65, so 4 gives A, B, C, D.
        /// </summary>
        private int m_SelectionNum = 4;
        /// <summary>
        /// 选项数量
        /// </summary>
        public int SelectionNum
        {
            get => m_SelectionNum;
            set => Set(ref m_SelectionNum, value);
        }

        /// <summary>
        /// The selected letters keep the order in which they were added, and that order carries
        /// into the comma-joined strings.
        /// </summary>
        private List<string> m_CorrectAnswers = new List<string>();
        /// <summary>
        /// 正确答案列表
        /// </summary>
        public List<string> CorrectAnswers
        {
            get => m_CorrectAnswers;
            set => Set(ref m_CorrectAnswers, value);
        }

        /// <summary>
        /// null means no judgment answer has been chosen yet, and StartAnswerQuestion refuses to
        /// start in that state.
        /// </summary>
        private bool? m_CorrectAnswer;
        /// <summary>
        /// 判断题正确答案
        /// </summary>
        public bool? CorrectAnswer
        {
            get => m_CorrectAnswer;
            set => Set(ref m_CorrectAnswer, value);
        }

        private bool m_IsStartButtonEnable = true;
        /// <summary>
        /// 开始按钮是否可用
        /// </summary>
        public bool IsStartButtonEnable
        {
            get => m_IsStartButtonEnable;
            set => Set(ref m_IsStartButtonEnable, value);
        }

        private string m_StartButtonText;
        /// <summary>
        /// 开始按钮显示的文本
        /// </summary>
        public string StartButtonText
        {
            get => m_StartButtonText;
            set => Set(ref m_StartButtonText, value);
        }

        private Visibility m_IsShowStudentSelection;
        /// <summary>
        /// 是否显示学生选择
        /// </summary>
        public Visibility IsShowStudentSelection
        {
            get => m_IsShowStudentSelection;
            // Every assignment, even of the current value, resets the scope to all students,
            // because the two lines after Set run regardless.
            set
            {
                Set(ref m_IsShowStudentSelection, value);
                IsAllStudent = true;
                IsConnectedStudent = false;
            }
        }

        private RelayCommand m_StartAnswerQuestion;
        /// <summary>
        /// 开始答题
        /// </summary>
        public RelayCommand StartAnswerQuestion => m_StartAnswerQuestion ?? (m_StartAnswerQuestion = new RelayCommand(() =>
        {
            // Validation returns before any button state changes, so a rejected start leaves the
            // button enabled.
            if (IsChoice && CorrectAnswers.Count == 0)
            {
                AnswerMachine.ShowToast("未设置选择题的正确答案", "setQuestionWindow");
                return;
            }

            if (IsJudgment && CorrectAnswer == null)
            {
                AnswerMachine.ShowToast("未设置判断题的正确答案", "setQuestionWindow");
                return;
            }

            //获取所有选项
            string AllOptions = "";
            // For SelectionNum 4 this builds "A,B,C,D,"; the trailing comma is cut with Substring
            // when the request is built.
            for (int Num = 0; Num < SelectionNum; Num++)
            {
                AllOptions += string.Format("{0},", Convert.ToString((char)(Num + 65)));
            }

            //获取所有正确选项
            string CorrectOptions = "";
            // The correct answers are joined the same way, e.g. ["A","C"] gives "A,C," before
            // trimming. For judgment questions the request sends "true,false" and "true" or
            // "false" instead. QuestionType is 3 for judgment, 1 for one correct answer and 2 for
            // several. UidList is empty when IsAllStudent is set on the VMLocator instance, and
            // otherwise holds RunGetUidList's result.
            foreach (string Item in CorrectAnswers)
            {
                CorrectOptions += Item + ",";
            }

            //构造创建问题请求
            CreateQuestionRequest cq_request = new CreateQuestionRequest()
            {
                TopicId = long.Parse(AnswerMachine.TopicId),
                QuestionType = IsJudgment ? 3 : (CorrectAnswers.Count == 1 ? 1 : 2),
                AllOptions = IsJudgment ? "true,false" : AllOptions.Substring(0, AllOptions.Length - 1),
                CorrectAnswer = IsJudgment ? 
                    (CorrectAnswer == true ? "true" : "false") :
                    CorrectOptions.Substring(0, CorrectOptions.Length - 1),
                Content = QuestionText,
                UidList = VMLocator.VMSetQuestion.IsAllStudent ? new List<int>() : AnswerMachine.RunGetUidList(),
                TeacherId = AnswerMachine.TeacherId.ToString(),
                LiveRoomId = AnswerMachine.LiveRoomId
            };

            // Disabled before the request starts. Each failure path restores the button, while
            // success leaves it disabled until Init or Clear resets it.
            IsStartButtonEnable = false;
            StartButtonText = "正在生成题目";

            //新开线程
            Task.Run(async () =>
            {
                //同步请求
                var result = await Start(JsonConvert.SerializeObject(cq_request));

                // Start has already restored the button and shown a toast when it returns null.
                if (result == null)
                    return;

                try
                {
                    CreateQuestionResponse result_json = JsonConvert.DeserializeObject<CreateQuestionResponse>(result);
                    if (result_json.Code == 0)
                    {
                        // The question id is stored before the "AnswerStatus" message is sent, so
                        // a receiver of that message can already read it.
                        AnswerMachine.QuestionId = result_json.Data.QuestionId;
                        Messenger.Default.Send<string, AnswerMachine>("AnswerStatus");
                    }
                    else
                    {
                        AnswerMachine.ShowToast($"创建题目失败！{result_json.Msg}", "setQuestionWindow");
                        IsStartButtonEnable = true;
                        StartButtonText = "开始答题";
                    }
                }
                catch
                {
                    // Any exception lands here, including a response with null Data, and the
                    // button is restored so the start can be retried.
                    AnswerMachine.ShowToast("返回的数据异常", "setQuestionWindow");
                    IsStartButtonEnable = true;
                    StartButtonText = "开始答题";
                }
            });
        }));

        /// <summary>
        /// 启动响应器
        /// </summary>
        /// <returns>委托线程</returns>
        private async Task<string> Start(string json)
        {
            try
            {
                // The path is appended directly to AnswerMachine.Url.
                return await Lib.Http.PostAsync(AnswerMachine.Url + "v1/live/course/answer/question/save", json);
            }
            catch (Exception ex)
            {
                // On failure the button is restored here rather than in the caller, which only
                // sees null.
                AnswerMachine.RunLogFatal(ex, "AnswerMachine::VMSetQuestion::StartAnswerQuestion");
                AnswerMachine.ShowToast("服务器异常", "setQuestionWindow");
                IsStartButtonEnable = true;
                StartButtonText = "开始答题";
                return null;
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            // Empties the existing list in place, and the ?. makes a null list a no-op, whereas
            // Clear swaps in a new list. Neither method touches IsChoice, IsJudgment or
            // QuestionText.
            CorrectAnswers?.Clear(); //清除所有正确选项
            CorrectAnswer = null; //设置为不选择
            SelectionNum = 4; //恢复选项数量为4
            IsStartButtonEnable = true;
            StartButtonText = "开始答题";
        }

        /// <summary>
        /// 获取正确答案
        /// </summary>
        /// <returns>正确答案</returns>
        public string GetCorrectAnswer()
        {
            // This is the display form: "√" for true and "×" for false or null, unlike the "true"
            // and "false" strings sent to the server.
            if (IsJudgment)
            {
                if(CorrectAnswer == true)
                {
                    return "√";
                }
                else
                {
                    return "×";
                }
            }
            else
            {
                // The choices are joined in list order, e.g. ["B","D"] gives "B,D".
                string CorrectOptions = "";
                foreach (string Item in CorrectAnswers)
                {
                    CorrectOptions += Item + ",";
                }
                return CorrectOptions.Substring(0, CorrectOptions.Length - 1);
            }
        }

        /// <summary>
        /// 获取题目类型
        /// </summary>
        /// <returns>1：单选，2：多选，3：判断</returns>
        public int GetQuestionType()
        {
            // Uses the same rule as the request's QuestionType, so the displayed type and the type
            // sent to the server agree.
            if (IsJudgment)
            {
                return 3;
            }
            if (CorrectAnswers.Count == 1)
            {
                return 1;
            }
            return 2;
        }

        /// <summary>
        /// 获取全部选项
        /// </summary>
        /// <returns>全部选项的列表</returns>
        public List<string> GetAllOptions()
        {
            List<string> result = new List<string>();
            if (IsJudgment)
            {
                result.Add("√");
                result.Add("×");
            }
            else
            {
                // SelectionNum 3 yields A, B, C; the judgment branch uses the same √ and × symbols
                // as GetCorrectAnswer.
                for (int i = 0; i < SelectionNum; i++)
                {
                    result.Add(((char)(65 + i)).ToString());
                }
            }
            return result;
        }

        /// <summary>
        /// 清除选择页面
        /// </summary>
        public void Clear()
        {
            SelectionNum = 4;
            // Assigning a new list goes through Set, unlike Init, which empties the existing list
            // in place.
            CorrectAnswers = new List<string>();
            CorrectAnswer = null;
            IsStartButtonEnable = true;
            StartButtonText = "开始答题";
        }
    }
}
