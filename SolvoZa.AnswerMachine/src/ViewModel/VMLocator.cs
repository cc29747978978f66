namespace SolvoZa.AnswerMachine.ViewModel
{
    /// <summary>
    /// 窗口绑定的视图模型，每个只有一个实例
    /// </summary>
    static class VMLocator
    {
        /// <summary>
        /// 设置题目窗口
        /// </summary>
        public static VMSetQuestion VMSetQuestion { get; } = new VMSetQuestion();

        /// <summary>
        /// 排行榜窗口
        /// </summary>
        public static VMRankingList VMRankingList { get; } = new VMRankingList();
    }
}
