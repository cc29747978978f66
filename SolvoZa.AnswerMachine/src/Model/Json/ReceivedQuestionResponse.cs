/*
 * Maps a websocket message that carries a question. Unlike AnswerRequest and AnswerStatusResponse,
 * it derives straight from WebsocketBase, so only the common envelope fields plus "data" bind. The
 * nested data holds the question's type, option and correct-answer strings, content, topic id and
 * question id.
 */
using Newtonsoft.Json;
using System;

namespace SolvoZa.AnswerMachine.Model.Json
{
    class ReceivedQuestionDataData
    {
        [JsonProperty("topicId")]
        public int TopicId { get; set; }

        [JsonProperty("questionType")]
        public int QuestionType { get; set; }

        [JsonProperty("allOptions")]
        public string AllOptions { get; set; }

        [JsonProperty("correctAnswer")]
        public string CorrectAnswer { get; set; }

        [JsonProperty("content")]
        public string Content { get; set; }

        [JsonProperty("questionId")]
        public int QuestionId { get; set; }
    }

    class ReceivedQuestionData
    {
        [JsonProperty("type")]
        public int Type { get; set; }

        [JsonProperty("data")]
        public ReceivedQuestionDataData Data { get; set; }
    }

    class ReceivedQuestionResponse : WebsocketBase
    {
        [JsonProperty("data")]
        public ReceivedQuestionData Data { get; set; }
    }
}
