/*
 * Reply from the question-save call. VMSetQuestion treats Code 0 as success and then reads
 * Data.QuestionId; on any other code it shows Msg.
 */
using Newtonsoft.Json;

namespace SolvoZa.AnswerMachine.Model.Json
{
    class CreateQuestionData
    {
        [JsonProperty("questionId")]
        public int QuestionId { get; set; }
    }

    class CreateQuestionResponse
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("msg")]
        public string Msg { get; set; }

        [JsonProperty("data")]
        public CreateQuestionData Data { get; set; }
    }
}
