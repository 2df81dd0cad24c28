/*
 * Plain data row for one ranked student: position, name, class, numeric score and letter grade.
 */
namespace ObvoTix
{
    public class BestPerformer
    {
        public int Rank { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Class { get; set; } = string.Empty;
        public double Score { get; set; }
        public string Grade { get; set; } = string.Empty;
    }
}
