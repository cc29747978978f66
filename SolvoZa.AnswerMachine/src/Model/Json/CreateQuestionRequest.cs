/*
 * Body of the question-save call built by VMSetQuestion.StartAnswerQuestion. AllOptions and
 * CorrectAnswer are comma-joined strings such as "A,B,C,D" and "A,C".
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SolvoZa.AnswerMachine.Model.Json
{
    class CreateQuestionRequest
    {
        [JsonProperty("topicId")]
        public long TopicId { get; set; }

        [JsonProperty("questionType")]
        public int QuestionType { get; set; }

        [JsonProperty("allOptions")]
        public string AllOptions { get; set; }

        [JsonProperty("correctAnswer")]
        public string CorrectAnswer { get; set; }

        [JsonProperty("content")]
        public string Content { get; set; }

        [JsonProperty("uidList")]
        public List<int> UidList { get; set; }

        [JsonProperty("teacherId")]
        public string TeacherId { get; set; }

        /// <summary>
        /// The JSON key is "zbId"; only the property name differs.
        /// </summary>
        [JsonProperty("zbId")]
        public string LiveRoomId { get; set; }
    }
}
