using System;

namespace ObvoTix.Services
{
    /// <summary>
    /// A user account as listed on the admin page.
    /// </summary>
    public class UserAccountModel
    {
        public int Id { get; set; }
        public string Username { get; set; } = "";
        public string FullName { get; set; } = "";
        public string Role { get; set; } = "";
        public string Department { get; set; } = "";
    }

    /// <summary>
    /// A school holiday as stored by the admin API.
    /// </summary>
    public class HolidayModel
    {
        public int Id { get; set; }
        public string Title { get; set; } = "";
        public string Description { get; set; } = "";
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Type { get; set; } = "";
    }

    /// <summary>
    /// A report comment for a mark range, optionally limited to a class and stream.
    /// </summary>
    public class CommentModel
    {
        public int Id { get; set; }
        public string AcademicYear { get; set; } = "";
        public string Term { get; set; } = "";
        public string Class { get; set; } = "";
        public string Stream { get; set; } = "";
        public string CommentType { get; set; } = "";
        public decimal MinMark { get; set; }
        public decimal MaxMark { get; set; }
        public string ConditionType { get; set; } = "";
        public string ConditionValue { get; set; } = "";
        public string CommentText { get; set; } = "";
        public bool IsActive { get; set; }
    }

    /// <summary>
    /// Start, end and closing dates of one term; the admin API keys it by year and term.
    /// </summary>
    public class TermSettingsModel
    {
        public int TermId { get; set; }
        public string AcademicYear { get; set; } = "";
        public string Term { get; set; } = "";
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public DateTime ClosingDate { get; set; }
        public bool IsActive { get; set; }
    }
}
