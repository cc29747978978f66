/*
 * Maps one entry of the "answerDetailInfoList" JSON array. Newtonsoft binds each camelCase key to
 * its property, with consumingTime as an int, isTrue as a bool and imgUrl as a string URL.
 */
using Newtonsoft.Json;

namespace SolvoZa.AnswerMachine.Model.Json
{
    class AnswerDetailInfoListItem
    {
        [JsonProperty("studentId")]
        public string StudentId { get; set; }

        [JsonProperty("answerOption")]
        public string AnswerOption { get; set; }

        [JsonProperty("consumingTime")]
        public int ConsumingTime { get; set; }

        [JsonProperty("isTrue")]
        public bool IsTrue { get; set; }

        [JsonProperty("studentName")]
        public string StudentName { get; set; }

        [JsonProperty("imgUrl")]
        public string ImgUrl { get; set; }
    }
}
