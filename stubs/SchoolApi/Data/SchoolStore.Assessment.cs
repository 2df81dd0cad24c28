// Stand-in for the school API server's assessment tables (subjects, papers, paper components,
// marks, class-subject configuration); part of the in-memory store of stubs/SchoolApi.
namespace SchoolApi.Data;

public sealed partial class SchoolStore
{
    /// <summary>The school's subjects; also kept by the Admin area (api/Admin/subjects).</summary>
    public List<SubjectRecord> Subjects { get; } = new();
    public List<PaperRecord> Papers { get; } = new();
    public List<ComponentRecord> Components { get; } = new();
    public List<MarkRecord> Marks { get; } = new();
    public List<ClassSubjectRecord> ClassSubjects { get; } = new();

    private int _nextSubjectId = 1;
    private int _nextPaperId = 1;
    private int _nextComponentId = 1;

    /// <summary>Optional-subject slots of a term row, in order.</summary>
    public static readonly string[] SubjectSlots = Enumerable.Range(8, 11).Select(i => "SUB" + i).ToArray();

    public SubjectRecord AddSubject(SubjectRecord subject)
    {
        subject.SubjectId = _nextSubjectId++;
        Subjects.Add(subject);
        return subject;
    }

    public PaperRecord AddPaper(PaperRecord paper)
    {
        paper.PaperId = _nextPaperId++;
        Papers.Add(paper);
        return paper;
    }

    public ComponentRecord AddComponent(ComponentRecord component)
    {
        component.ComponentId = _nextComponentId++;
        Components.Add(component);
        return component;
    }

    public SubjectRecord? FindSubject(string? code) => Subjects.FirstOrDefault(s => Same(s.SubjectCode, code));

    /// <summary>The optional subject codes a term row holds in its SUB8 … SUB18 slots.</summary>
    public static List<string> OptionalCodes(TermRow row) =>
        SubjectSlots.Select(s => row.Subjects.TryGetValue(s, out var v) ? v : null)
            .Where(v => !string.IsNullOrWhiteSpace(v)).Select(v => v!.Trim().ToUpperInvariant()).Distinct().ToList();

    /// <summary>Replaces the optional subject codes of a term row (at most 11 slots).</summary>
    public static void SetOptionalCodes(TermRow row, IEnumerable<string> codes)
    {
        var list = codes.Where(c => !string.IsNullOrWhiteSpace(c)).Select(c => c.Trim().ToUpperInvariant()).Distinct().ToList();
        for (int i = 0; i < SubjectSlots.Length; i++)
            row.Subjects[SubjectSlots[i]] = i < list.Count ? list[i] : null;
        row.ModifiedDate = DateTime.Now;
    }

    /// <summary>Class configuration rows of a year, term and class.</summary>
    public List<ClassSubjectRecord> ClassConfig(string? year, string? term, string? className) =>
        ClassSubjects.Where(c => Same(c.AcademicYear, year) && Same(c.Term, term) && Same(c.Class, className)).ToList();

    /// <summary>
    /// Compulsory subject codes of a class: its configured compulsory rows, or, with no
    /// configuration, the school's compulsory subjects.
    /// </summary>
    public List<string> CompulsoryCodes(string? year, string? term, string? className)
    {
        var config = ClassConfig(year, term, className);
        var codes = config.Count > 0
            ? config.Where(c => c.IsCompulsory).Select(c => c.SubjectCode)
            : Subjects.Where(s => s.IsCompulsory && s.IsActive).Select(s => s.SubjectCode);
        return codes.Select(c => c.ToUpperInvariant()).Distinct().ToList();
    }
}

public sealed class SubjectRecord
{
    public int SubjectId { get; set; }
    public string SubjectCode { get; set; } = "";
    public string SubjectName { get; set; } = "";
    public bool IsCompulsory { get; set; }
    public bool IsActive { get; set; } = true;
    /// <summary>NURSERY, PRIMARY, O-LEVEL, A-LEVEL or UNIVERSITY (PapersPage filter).</summary>
    public string? SchoolLevel { get; set; }
}

/// <summary>A paper of a subject (Subject_Papers).</summary>
public sealed class PaperRecord
{
    public int PaperId { get; set; }
    public string SubjectCode { get; set; } = "";
    public string PaperName { get; set; } = "";
    public int PaperOrder { get; set; }
    public bool IsActive { get; set; } = true;
    public DateTime CreatedDate { get; set; }
    public DateTime? ModifiedDate { get; set; }
    public string? Username { get; set; }
}

/// <summary>A marked component of a paper (Paper_Components).</summary>
public sealed class ComponentRecord
{
    public int ComponentId { get; set; }
    public int PaperId { get; set; }
    public string ComponentCode { get; set; } = "";
    public decimal? MaxScore { get; set; }
    public bool IsActive { get; set; } = true;
    public DateTime CreatedDate { get; set; }
    public DateTime? ModifiedDate { get; set; }
    public string? Username { get; set; }
}

/// <summary>One student's mark on one component in one term.</summary>
public sealed class MarkRecord
{
    public int StudentTermId { get; set; }
    public int ComponentId { get; set; }
    public decimal Mark { get; set; }
}

/// <summary>A subject offered to a class in a year and term.</summary>
public sealed class ClassSubjectRecord
{
    public string? AcademicYear { get; set; }
    public string? Term { get; set; }
    public string? Class { get; set; }
    public string? Stream { get; set; }
    public string SubjectCode { get; set; } = "";
    public string? SubjectName { get; set; }
    public bool IsCompulsory { get; set; }
    public int? MaxStudents { get; set; }
}
