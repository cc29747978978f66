/*
 * One entry of AnswerStatsInfo.OptionList: an option label paired with an integer number.
 */
using Newtonsoft.Json;

namespace SolvoZa.AnswerMachine.Model.Json
{
    class OptionListItem
    {
        [JsonProperty("number")]
        public int Number { get; set; }

        [JsonProperty("option")]
        public string Option { get; set; }
    }
}
