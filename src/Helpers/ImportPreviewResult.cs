namespace ObvoTix.Helpers
{
    /// <summary>
    /// Counts of an Excel import preview: rows read, and how many are new, edited or unchanged.
    /// </summary>
    public class ImportPreviewResult
    {
        public int TotalRows { get; set; }
        public int NewCount { get; set; }
        public int EditedCount { get; set; }
        public int UnchangedCount { get; set; }
    }
}
