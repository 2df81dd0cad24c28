namespace ObvoTix.Models
{
    /// <summary>
    /// One component column of the marks grid; the grid rows key their marks on ComponentId.
    /// </summary>
    public class ComponentColumn : SubjectComponent
    {
        /// <summary>The column header's text when the grid is copied (Excel export).</summary>
        public override string ToString() => ComponentCode;
    }
}
