namespace ObvoTix.Models
{
    /// <summary>
    /// One component column of the marks grid; the grid rows key their marks on ComponentId.
    /// </summary>
    public class ComponentColumn : SubjectComponent
    {
    }
}
