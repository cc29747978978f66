/*
 * View row for the ranking list. VMRankingList fills it from RankingListItem, loading Photo from
 * the image URL and storing Accuracy as a truncated whole-number percentage.
 */
using System.Windows.Media.Imaging;

namespace SolvoZa.AnswerMachine.Model
{
    class Rank
    {
        public int Index { get; set; }

        public BitmapSource Photo { get; set; }

        public string UserName { get; set; }

        public int AnswerTimes { get; set; }

        public int CorrectTimes { get; set; }

        public int WrongTimes { get; set; }

        public int Accuracy { get; set; }
    }
}
