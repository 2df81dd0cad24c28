// Stand-in for the school API server's database: the in-memory store of stubs/SchoolApi, with
// the student master and term register.
namespace SchoolApi.Data;

/// <summary>
/// The server's data, held in memory for the life of the process. Each area keeps its own
/// tables in its own partial file; the student master and the term register are shared here.
/// Callers lock <see cref="Sync"/> around every read and write.
/// </summary>
public sealed partial class SchoolStore
{
    public object Sync { get; } = new();
    public IConfiguration Configuration { get; }

    public List<MasterStudent> Students { get; } = new();
    public List<TermRow> TermRows { get; } = new();

    private int _nextStudentId = 1;
    private int _nextTermRowId = 1;

    public SchoolStore(IConfiguration configuration)
    {
        Configuration = configuration;
    }

    public static bool Same(string? a, string? b) =>
        string.Equals((a ?? "").Trim(), (b ?? "").Trim(), StringComparison.OrdinalIgnoreCase);

    /// <summary>Blank stored status counts as ACTIVE.</summary>
    public static bool IsActive(string? status) => string.IsNullOrWhiteSpace(status) || Same(status, "ACTIVE");

    public MasterStudent? FindStudent(string? studentNumber) =>
        Students.FirstOrDefault(s => Same(s.StudentNumber, studentNumber));

    public MasterStudent AddStudent(MasterStudent student)
    {
        student.StudentId = _nextStudentId++;
        Students.Add(student);
        return student;
    }

    public TermRow AddTermRow(TermRow row)
    {
        row.StudentTermId = _nextTermRowId++;
        TermRows.Add(row);
        return row;
    }

    /// <summary>
    /// Term rows of a year and term (class and stream when given, blank means all), joined to
    /// their master records, in class, stream and student-number order.
    /// </summary>
    public List<(TermRow Term, MasterStudent? Master)> Enrolled(string? year, string? term, string? className = null, string? stream = null, bool activeOnly = false)
    {
        return TermRows
            .Where(r => Same(r.AcademicYear, year) && Same(r.Term, term))
            .Where(r => string.IsNullOrWhiteSpace(className) || Same(r.Class, className))
            .Where(r => string.IsNullOrWhiteSpace(stream) || Same(r.Stream, stream))
            .Where(r => !activeOnly || IsActive(r.Status))
            .OrderBy(r => r.Class).ThenBy(r => r.Stream).ThenBy(r => r.StudentNumber)
            .Select(r => (r, FindStudent(r.StudentNumber)))
            .ToList();
    }
}

/// <summary>A student's master record.</summary>
public sealed class MasterStudent
{
    public int StudentId { get; set; }
    public string StudentNumber { get; set; } = "";
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? OtherName { get; set; }
    public string? Gender { get; set; }
    public string? DefaultClass { get; set; }
    public string? DefaultStream { get; set; }
    public string? DefaultHouse { get; set; }
    public string? DefaultSection { get; set; }
    public string? Category { get; set; }
    public string? Status { get; set; }
    public string? Username { get; set; }
    public string? Section { get; set; }
    public string? LIN { get; set; }
    public string? PaymentCode { get; set; }
    public DateTime? EntryDate { get; set; }
}

/// <summary>A student's place in one year and term (Student_Term).</summary>
public sealed class TermRow
{
    public int StudentTermId { get; set; }
    public string StudentNumber { get; set; } = "";
    public string? AcademicYear { get; set; }
    public string? Term { get; set; }
    public string? Class { get; set; }
    public string? Stream { get; set; }
    public string? Section { get; set; }
    public string? House { get; set; }
    public string? Status { get; set; }
    public string? PaymentCode { get; set; }
    public string? Category { get; set; }
    public string? Username { get; set; }
    public DateTime? EntryDate { get; set; }
    public DateTime? ModifiedDate { get; set; }
    /// <summary>Optional-subject slots SUB8 … SUB18.</summary>
    public Dictionary<string, string?> Subjects { get; set; } = new(StringComparer.OrdinalIgnoreCase);
}
