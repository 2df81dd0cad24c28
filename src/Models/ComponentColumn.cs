namespace ObvoTix.Models
{
    /// <summary>
    /// One component column of the marks grid; the grid rows key their marks on ComponentId.
    /// </summary>
    public class ComponentColumn : SubjectComponent
    {
        /// <summary>
        /// The column header's text when the grid is copied (Excel export). Two papers may share a
        /// component code, so the paper's name comes first to keep each header unique.
        /// </summary>
        public override string ToString() => $"{PaperName} {ComponentCode}";
    }
}
