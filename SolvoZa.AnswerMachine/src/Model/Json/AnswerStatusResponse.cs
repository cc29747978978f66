/*
 * Mirrors AnswerRequest's nesting for the reply. AnswerStatusResponse adds "data" to the
 * WebsocketOutputData envelope, and its inner "data" holds the per-student answerDetailInfoList
 * and the aggregate answerStatsInfo.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SolvoZa.AnswerMachine.Model.Json
{
    class AnswerStatusDataData
    {
        [JsonProperty("answerDetailInfoList")]
        public List<AnswerDetailInfoListItem> AnswerDetailInfoList { get; set; }

        [JsonProperty("answerStatsInfo")]
        public AnswerStatsInfo AnswerStatsInfo { get; set; }
    }

    class AnswerStatusData
    {
        [JsonProperty("type")]
        public int Type { get; set; }

        [JsonProperty("data")]
        public AnswerStatusDataData Data { get; set; }
    }

    class AnswerStatusResponse : WebsocketOutputData
    {
        [JsonProperty("data")]
        public AnswerStatusData Data { get; set; }
    }
}
