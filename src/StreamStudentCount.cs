namespace ObvoTix
{
    /// <summary>
    /// Holds the total number of students for a specific stream (EAST/WEST/NORTH/SOUTH) within a class.
    /// </summary>
    public class StreamStudentCount
    {
        /// <summary>
        /// Stream name (EAST/WEST/NORTH/SOUTH). If empty, it is not used.
        /// </summary>
        public string Stream { get; set; } = string.Empty;

        /// <summary>
        /// Total students in this stream.
        /// </summary>
        public int TotalStudents { get; set; }

        /// <summary>
        /// Percentage of the class total (0-100).
        /// </summary>
        public double PercentOfClass { get; set; }

        /// <summary>
        /// Text for a single stream label in the distribution view.
        /// </summary>
        public string DisplayText
        {
            get
            {
                // A stream of 7 students gives "EAST: 7". Its PercentOfClass, set by the producer,
                // would be about 11.3 for a class of 62.
                if (!string.IsNullOrWhiteSpace(Stream))
                    return $"{Stream}: {TotalStudents}";

                // An empty or whitespace stream shows the count alone, such as "7".
                return $"{TotalStudents}";
            }
        }
    }
}
