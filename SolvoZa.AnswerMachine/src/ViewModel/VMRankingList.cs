/*
 * Loads the ranking for the current topic and exposes it as RankList for binding. GetRankingList
 * empties the list and posts the request on a thread-pool task through Start. On a zero Code it
 * marshals to the application dispatcher and rebuilds the list from the response rows. Start turns
 * any HTTP exception into a logged toast and a null result, which makes the caller stop.
 */
using MvvmTool;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SolvoZa.AnswerMachine.Model;
using SolvoZa.AnswerMachine.Model.Json;

namespace SolvoZa.AnswerMachine.ViewModel
{
    class VMRankingList : NotifyBase
    {
        private ObservableCollection<Rank> m_RankList = new ObservableCollection<Rank>();
        public ObservableCollection<Rank> RankList
        {
            get => m_RankList;
            set => Set(ref m_RankList, value);
        }

        /// <summary>
        /// 获取排行榜
        /// </summary>
        public void GetRankingList()
        {
            // Emptied at once, so old rows vanish while the request runs; on any failure the list
            // stays empty.
            RankList.Clear();

            // int.Parse runs on the calling thread before the task starts. A non-numeric TopicId
            // therefore throws to the caller rather than into the catch blocks below.
            RankingListRequest request = new RankingListRequest()
            {
                TopicId = int.Parse(AnswerMachine.TopicId),
                StoreCode = null
            };

            //新开线程
            Task.Run(async () =>
            {
                //同步请求
                var result = await Start(JsonConvert.SerializeObject(request));

                if (result == null)
                    return;

                try
                {
                    RankingListResponse result_json = JsonConvert.DeserializeObject<RankingListResponse>(result);
                    if (result_json.Code == 0)
                    {
                        // The pool thread installs a DispatcherSynchronizationContext for the
                        // application's dispatcher and posts to it. The delegate therefore runs on
                        // the UI thread, which is where the bound ObservableCollection is changed
                        // and the BitmapImage objects are created.
                        ThreadPool.QueueUserWorkItem(new WaitCallback(delegate (object obj)
                        {
                            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                            SynchronizationContext.Current.Post(delegate (object obj1)
                            {
                                try
                                {
                                    // A later response replaces the rows of an earlier one.
                                    RankList.Clear();
                                    //添加到表格
                                    foreach (RankingListItem Item in result_json.Data)
                                    {
                                        // The int cast truncates the scaled accuracy, e.g. 0.756
                                        // becomes 75.6 and then 75; a null or empty ImgUrl gives a
                                        // row with no photo.
                                        RankList.Add(new Rank()
                                        {
                                            Index = Item.Ranking,
                                            Photo = Item.ImgUrl == null || Item.ImgUrl == "" ? null : new BitmapImage(new Uri(Item.ImgUrl)),
                                            UserName = Item.Name,
                                            AnswerTimes = Item.AnswerTimes,
                                            CorrectTimes = Item.CorrectTimes,
                                            WrongTimes = Item.ErrorTimes,
                                            Accuracy = (int)(Item.Accuracy * 100)
                                        });
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A null Data list or a bad ImgUrl fails here, on the UI thread.
                                    AnswerMachine.ShowToast("返回的数据异常", "rankingListWindow");
                                    AnswerMachine.RunLogFatal(ex, "AnswerMachine::VMRankingList::GetRankingList");
                                }
                            }, null);
                        }));
                    }
                    else
                    {
                        // The rows stay cleared, and the server's Msg is appended to the toast.
                        AnswerMachine.ShowToast($"获取排行榜失败！{result_json.Msg}", "rankingListWindow");
                    }
                }
                catch (Exception ex)
                {
                    // Bad JSON ends up here and is logged as fatal.
                    AnswerMachine.ShowToast("返回的数据异常", "rankingListWindow");
                    AnswerMachine.RunLogFatal(ex, "AnswerMachine::VMRankingList::GetRankingList");
                }
            });
        }

        /// <summary>
        /// 启动响应器
        /// </summary>
        /// <returns>委托线程</returns>
        private async Task<string> Start(string json)
        {
            try
            {
                // The path is appended directly to AnswerMachine.Url with no separator added, so
                // Url must end with one to form a valid endpoint.
                return await Lib.Http.PostAsync(AnswerMachine.Url + "v1/live/course/answer/ranking", json);
            }
            catch (Exception ex)
            {
                AnswerMachine.RunLogFatal(ex, "AnswerMachine::VMRankingList::Start");
                AnswerMachine.ShowToast("服务器异常", "rankingListWindow");
                return null;
            }
        }
    }
}
