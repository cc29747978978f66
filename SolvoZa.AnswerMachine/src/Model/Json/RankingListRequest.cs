/*
 * Request body for the ranking call; VMRankingList always sends StoreCode as null.
 */
using Newtonsoft.Json;

namespace SolvoZa.AnswerMachine.Model.Json
{
    class RankingListRequest
    {
        [JsonProperty("topicId")]
        public int TopicId { get; set; }

        [JsonProperty("storeCode")]
        public string StoreCode { get; set; }
    }
}
