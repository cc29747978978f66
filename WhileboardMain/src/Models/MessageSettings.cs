namespace WhileboardMain.Models
{
    /// <summary>
    /// Defaults for chat message options: forbidden-word and text evaluation start off, anonymous
    /// evaluation and image sending start on.
    /// </summary>
    public class MessageSettings
    {
        /// <summary>
        /// 所有违禁词语：否
        /// </summary>
        public bool IsAllForbiddenWords { get; set; }

        /// <summary>
        /// 文字评语：否
        /// </summary>
        public bool IsWordsEvaluation { get; set; }

        /// <summary>
        /// 匿名评语：是
        /// </summary>
        public bool IsAnonymousEvaluation { get; set; } = true;

        /// <summary>
        /// 文件类型：是
        /// </summary>
        public bool IsSendImageEnabled { get; set; } = true;
    }
}
