using System;

namespace ObvoTix.Models
{
    public enum ProgramStatus
    {
        Completed,
        Ongoing,
        Upcoming
    }

    /// <summary>
    /// One school program or event on the information board. Color is a hex colour text.
    /// </summary>
    public class SchoolProgram
    {
        public int Id { get; set; }
        public string Title { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Location { get; set; } = string.Empty;
        public string Category { get; set; } = string.Empty;
        public string OrganizedBy { get; set; } = string.Empty;
        public ProgramStatus Status { get; set; }
        public bool IsAllDay { get; set; }
        public string Color { get; set; } = string.Empty;
    }

    /// <summary>
    /// Search text and category of the information board; null turns a filter off.
    /// </summary>
    public class ProgramFilter
    {
        public string? SearchText { get; set; }
        public string? Category { get; set; }
    }
}
