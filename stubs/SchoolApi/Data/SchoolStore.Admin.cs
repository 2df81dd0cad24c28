// Stand-in for the school API server's admin tables; part of the in-memory store of stubs/SchoolApi.
namespace SchoolApi.Data;

/// <summary>
/// Admin tables: user accounts (seeded from section "Users" of schoolapi.settings.json), grade
/// scales, subjects, holidays, report comments and term settings.
/// </summary>
public sealed partial class SchoolStore
{
    private List<UserAccount>? _users;

    /// <summary>User accounts, read from the settings on first use (the program cannot create them).</summary>
    public List<UserAccount> Users => _users ??= Configuration.GetSection("Users").Get<List<UserAccount>>() ?? new();

    public List<GradeScaleRecord> GradeScales { get; } = new();
    public List<HolidayRecord> Holidays { get; } = new();
    public List<CommentRecord> Comments { get; } = new();
    public List<TermSettingsRecord> TermSettings { get; } = new();

    private int _nextGradeId = 1;
    private int _nextHolidayId = 1;
    private int _nextCommentId = 1;
    private int _nextTermSettingsId = 1;

    public int NextGradeId() => _nextGradeId++;
    public int NextHolidayId() => _nextHolidayId++;
    public int NextCommentId() => _nextCommentId++;
    public int NextTermSettingsId() => _nextTermSettingsId++;
}

public sealed class UserAccount
{
    public int Id { get; set; }
    public string Username { get; set; } = "";
    public string FullName { get; set; } = "";
    public string Role { get; set; } = "";
    public string Department { get; set; } = "";
    public string Status { get; set; } = "Active";
}

public sealed class GradeScaleRecord
{
    public int GradeId { get; set; }
    public decimal MinMark { get; set; }
    public decimal MaxMark { get; set; }
    public string Grade { get; set; } = "";
    public string Remark { get; set; } = "";
    public bool IsActive { get; set; }
}

public sealed class HolidayRecord
{
    public int Id { get; set; }
    public string AcademicYear { get; set; } = "";
    public string Title { get; set; } = "";
    public string Description { get; set; } = "";
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public string Type { get; set; } = "";
    public bool IsActive { get; set; } = true;
}

public sealed class CommentRecord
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

public sealed class TermSettingsRecord
{
    public int TermId { get; set; }
    public string AcademicYear { get; set; } = "";
    public string Term { get; set; } = "";
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public DateTime ClosingDate { get; set; }
    public bool IsActive { get; set; } = true;
}
