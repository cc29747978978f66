/*
 * JSON body for submitting one student's answer to a question; studentId is a long here, while
 * other types in this namespace carry student ids as strings.
 */
using Newtonsoft.Json;

namespace SolvoZa.AnswerMachine.Model.Json
{
    class CommitAnswerRequest
    {
        [JsonProperty("questionId")]
        public int QuestionId { get; set; }

        [JsonProperty("studentId")]
        public long StudentId { get; set; }

        [JsonProperty("topicId")]
        public int TopicId { get; set; }

        [JsonProperty("questionType")]
        public int QuestionType { get; set; }

        [JsonProperty("answerOption")]
        public string AnswerOption { get; set; }
    }
}
