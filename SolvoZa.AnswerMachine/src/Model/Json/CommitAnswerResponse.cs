/*
 * Reply to an answer commit: a code, a msg, and "data" bound as a plain string.
 */
using Newtonsoft.Json;

namespace SolvoZa.AnswerMachine.Model.Json
{
    class CommitAnswerResponse
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("msg")]
        public string Msg { get; set; }

        [JsonProperty("data")]
        public string Data { get; set; }
    }
}
