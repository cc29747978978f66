/*
 * Maps the ranking reply: Code 0 means success, Msg carries the server's text otherwise, and Data
 * is the list of per-student rows. VMRankingList turns each row into a Rank.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SolvoZa.AnswerMachine.Model.Json
{
    class RankingListItem
    {
        [JsonProperty("studentId")]
        public string StudentId { get; set; }

        [JsonProperty("ranking")]
        public int Ranking { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("answerTimes")]
        public int AnswerTimes { get; set; }

        [JsonProperty("correctTimes")]
        public int CorrectTimes { get; set; }

        [JsonProperty("errorTimes")]
        public int ErrorTimes { get; set; }

        /// <summary>
        /// VMRankingList multiplies this value by 100 and truncates it, e.g. 0.756 shows as 75.
        /// </summary>
        [JsonProperty("accuracy")]
        public double Accuracy { get; set; }

        [JsonProperty("imgUrl")]
        public string ImgUrl { get; set; }
    }

    class RankingListResponse
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("msg")]
        public string Msg { get; set; }

        [JsonProperty("data")]
        public List<RankingListItem> Data { get; set; }
    }
}
