// Stand-in for the school API server: the request bodies and row shapes that the Master, Basic,
// Dashboard and Assessment endpoints share, and the reply envelope of every endpoint file.
using System.Text.Json;
using System.Text.Json.Serialization;
using SchoolApi.Data;

namespace SchoolApi.Endpoints;

/// <summary>Row shapes and rules shared by the student endpoints.</summary>
public static class StudentRows
{
    /// <summary>The {success,message,data,errors,timestamp} envelope.</summary>
    public static object Ok<T>(T data, string message = "") =>
        new { success = true, message, data, errors = (List<string>?)null, timestamp = DateTime.Now };

    /// <summary>A refusal: no data key, so a client reading Data as a value type can still read it.</summary>
    public static object Fail(string message) =>
        new { success = false, message, errors = new List<string> { message }, timestamp = DateTime.Now };

    /// <summary>A blank filter matches all; ACTIVE also matches a blank stored status.</summary>
    public static bool StatusMatches(string? stored, string? wanted) =>
        string.IsNullOrWhiteSpace(wanted) ||
        (SchoolStore.Same(wanted, "ACTIVE") ? SchoolStore.IsActive(stored) : SchoolStore.Same(stored, wanted));

    /// <summary>A term row's status, or its master's when the row has none.</summary>
    public static string? TermStatus(TermRow t, MasterStudent? m) =>
        string.IsNullOrWhiteSpace(t.Status) ? m?.Status : t.Status;

    public static bool Contains(string? value, string search) =>
        (value ?? "").Contains(search.Trim(), StringComparison.OrdinalIgnoreCase);

    public static bool MatchesSearch(MasterStudent? m, string studentNumber, string? search) =>
        string.IsNullOrWhiteSpace(search) || Contains(studentNumber, search) ||
        (m != null && (Contains(m.FirstName, search) || Contains(m.LastName, search) || Contains(m.OtherName, search)));

    /// <summary>A term row joined to its master record (StudentLoadClientDto and MissingInTermStudentDto).</summary>
    public static Dictionary<string, object?> TermDto(TermRow t, MasterStudent? m, int rowNum)
    {
        var d = new Dictionary<string, object?>
        {
            ["rowNum"] = rowNum,
            ["studentTermId"] = t.StudentTermId,
            ["studentId"] = m?.StudentId,
            ["academicYear"] = t.AcademicYear,
            ["term"] = t.Term,
            ["class"] = t.Class,
            ["stream"] = t.Stream,
            ["studentNumber"] = t.StudentNumber,
            ["firstName"] = m?.FirstName,
            ["lastName"] = m?.LastName,
            ["otherName"] = m?.OtherName,
            ["entryDate"] = t.EntryDate ?? m?.EntryDate,
            ["modifiedDate"] = t.ModifiedDate,
            ["gender"] = m?.Gender,
            ["section"] = t.Section,
            ["house"] = t.House,
            ["defaultHouse"] = t.House ?? m?.DefaultHouse,
            ["defaultClass"] = m?.DefaultClass,
            ["defaultStream"] = m?.DefaultStream,
            ["defaultSection"] = m?.DefaultSection,
            ["lin"] = m?.LIN,
            ["paymentCode"] = t.PaymentCode ?? m?.PaymentCode,
            ["category"] = t.Category ?? m?.Category,
            ["status"] = TermStatus(t, m),
            ["username"] = t.Username ?? m?.Username,
        };
        foreach (var slot in SchoolStore.SubjectSlots)
            d[slot.ToLowerInvariant()] = t.Subjects.TryGetValue(slot, out var v) ? v : null;
        return d;
    }

    /// <summary>A master record (MasterStudentData and StudentMasterClientDTOs).</summary>
    public static object MasterDto(MasterStudent m) => new
    {
        studentId = m.StudentId,
        studentNumber = m.StudentNumber,
        firstName = m.FirstName,
        lastName = m.LastName,
        otherName = m.OtherName,
        gender = m.Gender,
        defaultClass = m.DefaultClass,
        defaultStream = m.DefaultStream,
        defaultHouse = m.DefaultHouse,
        defaultSection = m.DefaultSection,
        lin = m.LIN,
        paymentCode = m.PaymentCode,
        category = m.Category,
        status = m.Status,
        username = m.Username,
        section = m.Section,
        entryDate = m.EntryDate
    };

    public static DateTime? ParseDate(string? s) => DateTime.TryParse(s, out var d) ? d : null;

    /// <summary>
    /// Creates or updates a master record from a body. Only fields present (non-null) are
    /// written; with <paramref name="skipBlank"/> blank strings are skipped too.
    /// Returns the record, whether it was created, or an error message.
    /// </summary>
    public static (MasterStudent? Student, bool Created, string? Error) UpsertMaster(SchoolStore db, StudentBody b, bool skipBlank = false)
    {
        var sn = (b.StudentNumber ?? "").Trim().ToUpperInvariant();
        if (sn.Length == 0) return (null, false, "Student number is required.");
        var m = db.FindStudent(sn);
        bool created = m == null;
        if (created)
        {
            if (string.IsNullOrWhiteSpace(b.FirstName) || string.IsNullOrWhiteSpace(b.LastName))
                return (null, false, $"First and last name are required for new student {sn}.");
            m = db.AddStudent(new MasterStudent { StudentNumber = sn, EntryDate = DateTime.Today, Status = "ACTIVE" });
        }
        string? V(string? s) => s == null || (skipBlank && s.Trim().Length == 0) ? null : s.Trim();
        m!.FirstName = V(b.FirstName) ?? m.FirstName;
        m.LastName = V(b.LastName) ?? m.LastName;
        m.OtherName = V(b.OtherName) ?? m.OtherName;
        m.Gender = V(b.Gender) ?? m.Gender;
        m.DefaultClass = V(b.DefaultClass) ?? m.DefaultClass;
        m.DefaultStream = V(b.DefaultStream) ?? m.DefaultStream;
        m.DefaultHouse = V(b.DefaultHouse) ?? m.DefaultHouse;
        m.DefaultSection = V(b.DefaultSection) ?? m.DefaultSection;
        m.Category = V(b.Category) ?? m.Category;
        m.PaymentCode = V(b.PaymentCode) ?? m.PaymentCode;
        m.LIN = V(b.LIN) ?? m.LIN;
        m.Section = V(b.Section) ?? m.Section;
        m.Username = V(b.Username) ?? m.Username;
        // A blank status never clears one: blank counts as ACTIVE anyway.
        if (!string.IsNullOrWhiteSpace(b.Status)) m.Status = b.Status.Trim().ToUpperInvariant();
        m.EntryDate = ParseDate(b.EntryDate) ?? m.EntryDate;
        return (m, created, null);
    }

    /// <summary>
    /// Finds the term row a body names: by studentTermId when above 0, otherwise by student
    /// number, year and term (created when <paramref name="create"/> and all three are known).
    /// </summary>
    public static TermRow? FindOrAddTermRow(SchoolStore db, TermBody b, string? year, string? term, bool create)
    {
        if (b.StudentTermId is > 0)
            return db.TermRows.FirstOrDefault(r => r.StudentTermId == b.StudentTermId);
        var sn = (b.StudentNumber ?? "").Trim().ToUpperInvariant();
        if (sn.Length == 0 || string.IsNullOrWhiteSpace(year) || string.IsNullOrWhiteSpace(term)) return null;
        var row = db.TermRows.FirstOrDefault(r => SchoolStore.Same(r.StudentNumber, sn) && SchoolStore.Same(r.AcademicYear, year) && SchoolStore.Same(r.Term, term));
        if (row != null || !create) return row;
        var m = db.FindStudent(sn);
        return db.AddTermRow(new TermRow
        {
            StudentNumber = sn, AcademicYear = year.Trim(), Term = term.Trim(),
            Class = m?.DefaultClass, Stream = m?.DefaultStream, Section = m?.DefaultSection, House = m?.DefaultHouse,
            PaymentCode = m?.PaymentCode, Category = m?.Category, Status = "ACTIVE", EntryDate = DateTime.Today
        });
    }

    /// <summary>Writes the non-null (and, for lin/username, non-blank) term fields of a body.</summary>
    public static void ApplyTerm(TermRow r, TermBody b, bool includePlace = true)
    {
        string? V(string? s) => s == null ? null : s.Trim();
        if (includePlace)
        {
            r.AcademicYear = V(b.AcademicYear) ?? r.AcademicYear;
            r.Term = V(b.Term) ?? r.Term;
            r.Class = V(b.Class) ?? r.Class;
        }
        r.Stream = V(b.Stream) ?? r.Stream;
        r.Section = V(b.Section) ?? r.Section;
        r.House = V(b.House) ?? V(b.DefaultHouse) ?? r.House;
        if (!string.IsNullOrWhiteSpace(b.Status)) r.Status = b.Status.Trim().ToUpperInvariant();
        r.PaymentCode = V(b.PaymentCode) ?? r.PaymentCode;
        r.Category = V(b.Category) ?? r.Category;
        if (!string.IsNullOrWhiteSpace(b.Username)) r.Username = b.Username.Trim();
        if (b.Extra != null)
            foreach (var (key, value) in b.Extra)
            {
                var slot = SchoolStore.SubjectSlots.FirstOrDefault(s => SchoolStore.Same(s, key));
                if (slot != null && value.ValueKind == JsonValueKind.String) r.Subjects[slot] = value.GetString();
            }
        r.ModifiedDate = DateTime.Now;
    }

    /// <summary>StudentUpsertDto / bulk master row (camelCase JSON).</summary>
    public sealed class StudentBody
    {
        public string? StudentNumber { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? OtherName { get; set; }
        public string? Gender { get; set; }
        public string? Status { get; set; }
        public string? DefaultClass { get; set; }
        public string? DefaultStream { get; set; }
        public string? DefaultHouse { get; set; }
        public string? DefaultSection { get; set; }
        public string? Category { get; set; }
        public string? PaymentCode { get; set; }
        public string? LIN { get; set; }
        public string? Section { get; set; }
        public string? Username { get; set; }
        public string? EntryDate { get; set; }
    }

    /// <summary>
    /// A term-row body: the union of UpsertStudentTermRequestDTO, StudentAssessmentEditDto,
    /// StudentBasicBulkRowDTO and StudentTermEditDTO. SUB8 … SUB18 land in <see cref="Extra"/>.
    /// </summary>
    public sealed class TermBody
    {
        public int? StudentTermId { get; set; }
        public string? StudentNumber { get; set; }
        public string? AcademicYear { get; set; }
        public string? Term { get; set; }
        public string? Class { get; set; }
        public string? Stream { get; set; }
        public string? Section { get; set; }
        public string? House { get; set; }
        public string? DefaultHouse { get; set; }
        public string? DefaultSection { get; set; }
        public string? Status { get; set; }
        public string? PaymentCode { get; set; }
        public string? Category { get; set; }
        public string? LIN { get; set; }
        public string? Username { get; set; }
        public string? EntryDate { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? OtherName { get; set; }
        public string? Gender { get; set; }
        [JsonExtensionData] public Dictionary<string, JsonElement>? Extra { get; set; }
    }
}
