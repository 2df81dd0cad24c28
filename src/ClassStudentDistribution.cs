using System.Collections.ObjectModel;
using System.Windows.Media;

namespace ObvoTix
{
    /// <summary>
    /// Holds total students per class (and optional per-stream breakdown) for Dashboard distribution UI.
    /// </summary>
    public class ClassStudentDistribution
    {
        /// <summary>
        /// Nothing here derives the totals. Whoever fills this keeps them consistent: for example,
        /// 62 of 256 students gives a PercentOfTotal of about 24.2.
        /// </summary>
        public string ClassName { get; set; } = string.Empty;

        /// <summary>
        /// Total students in this class.
        /// </summary>
        public int TotalStudents { get; set; }

        /// <summary>
        /// Percentage of the whole school (0-100).
        /// </summary>
        public double PercentOfTotal { get; set; }

        /// <summary>
        /// Optional breakdown per stream (EAST/WEST/NORTH/SOUTH).
        /// </summary>
        public ObservableCollection<StreamStudentCount> Streams { get; set; }
            = new ObservableCollection<StreamStudentCount>();

        /// <summary>
        /// Accent color for progress bars.
        /// </summary>
        public Brush? AccentBrush { get; set; }
    }
}
