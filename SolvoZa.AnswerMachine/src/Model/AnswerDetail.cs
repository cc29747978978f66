/*
 * Plain holder for one student's answer row: id, name, time spent and chosen answer as strings,
 * plus whether it was correct.
 */
namespace SolvoZa.AnswerMachine.Model
{
    class AnswerDetail
    {
        public string StudentID { get; set; }

        public string StudentName { get; set; }

        public string SpentTime { get; set; }

        public string SelectedAnswer { get; set; }

        public bool IsCorrect { get; set; }
    }
}
