/*
 * Plain holder pairing an option label with a student count and a ratio.
 */
namespace SolvoZa.AnswerMachine.Model
{
    class TopicOption
    {
        public string Option { get; set; }

        public int StudentNum { get; set; }

        public double Ratio { get; set; }
    }
}
