/*
 * Maps the "answerStatsInfo" JSON object of a question's aggregate results: accuracy as a double,
 * answer and total counts, the correct answer string, the question id and a per-option list of
 * OptionListItem entries.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SolvoZa.AnswerMachine.Model.Json
{
    class AnswerStatsInfo
    {
        [JsonProperty("accuracy")]
        public double Accuracy { get; set; }

        [JsonProperty("answerNum")]
        public int AnswerNum { get; set; }

        [JsonProperty("correctAnswer")]
        public string CorrectAnswer { get; set; }

        [JsonProperty("questionId")]
        public int QuestionId { get; set; }

        [JsonProperty("totalNum")]
        public int TotalNum { get; set; }

        [JsonProperty("optionList")]
        public List<OptionListItem> OptionList { get; set; }
    }
}
