/*
 * Builds a websocket request body. AnswerRequest adds a "data" object to the WebsocketInputData
 * envelope. That object nests its own "type" and a further "data" object with the question id,
 * topic id and uid list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SolvoZa.AnswerMachine.Model.Json
{
    class AnswerDataData
    {
        [JsonProperty("questionId")]
        public int QuestionId { get; set; }

        [JsonProperty("topicId")]
        public int TopicId { get; set; }

        [JsonProperty("uidList")]
        public List<int> UidList { get; set; }
    }

    class AnswerData
    {
        [JsonProperty("type")]
        public int Type { get; set; }

        [JsonProperty("data")]
        public AnswerDataData Data { get; set; }
    }

    class AnswerRequest : WebsocketInputData
    {
        [JsonProperty("data")]
        public AnswerData Data { get; set; }
    }
}
