// Stand-in for the school's HTTP API server (stubs/SchoolApi): its term-register routes.
using SchoolApi.Data;
using static SchoolApi.Endpoints.StudentRows;

namespace SchoolApi.Endpoints;

/// <summary>
/// Stand-in for the server's term-register routes (api/Basic/*, api/students/term/*,
/// api/students/basic/*): Student_Term rows joined to the student master.
/// </summary>
public static class BasicEndpoints
{
    public static void MapBasicEndpoints(this WebApplication app)
    {
        // Wrapped term rows of a year and term, filtered; a blank class means all classes.
        app.MapGet("api/Basic/by-year-term-class", (SchoolStore db, string? academicYear, string? term, string? className,
            string? stream, string? category, string? status, string? search) =>
        {
            lock (db.Sync)
            {
                int n = 0;
                var rows = db.Enrolled(academicYear, term, className, stream)
                    .Where(e => string.IsNullOrWhiteSpace(category) || SchoolStore.Same(e.Term.Category ?? e.Master?.Category, category))
                    .Where(e => StudentRows.StatusMatches(StudentRows.TermStatus(e.Term, e.Master), status))
                    .Where(e => StudentRows.MatchesSearch(e.Master, e.Term.StudentNumber, search))
                    .Select(e => StudentRows.TermDto(e.Term, e.Master, ++n)).ToList();
                return Results.Ok(StudentRows.Ok(rows, $"{rows.Count} student(s) found."));
            }
        });

        app.MapGet("api/Basic/by-year-term-class-number", (SchoolStore db, string? academicYear, string? term, string? className, string? studentNumber) =>
        {
            lock (db.Sync)
            {
                var e = db.Enrolled(academicYear, term, className).FirstOrDefault(x => SchoolStore.Same(x.Term.StudentNumber, studentNumber));
                return Results.Ok(e.Term == null
                    ? StudentRows.Fail("Student not found in this term.")
                    : StudentRows.Ok(StudentRows.TermDto(e.Term, e.Master, 1)));
            }
        });

        app.MapPost("api/Basic/add-students-to-term", (SchoolStore db, TermStudents body) =>
        {
            lock (db.Sync)
            {
                int added = 0, skipped = 0;
                foreach (var item in body.Students ?? new())
                {
                    var row = PlaceInTerm(db, body, item, item.Status ?? "ACTIVE", reactivate: true);
                    if (row != null) added++; else skipped++;
                }
                return Results.Ok(new
                {
                    success = added > 0,
                    message = added > 0 ? $"{added} student(s) added to {body.Term} {body.AcademicYear}" + (skipped > 0 ? $", {skipped} already there." : ".")
                                        : "No students were added: they are already in this term."
                });
            }
        });

        // An INACTIVE term row keeps the student out of the term and out of missing-between-terms.
        app.MapPost("api/Basic/exclude-student-from-term", (SchoolStore db, TermStudents body) =>
        {
            lock (db.Sync)
            {
                int n = 0;
                foreach (var item in body.Students ?? new())
                    if (PlaceInTerm(db, body, item, "INACTIVE", reactivate: false, exclude: true) != null) n++;
                return Results.Ok(new { success = n > 0, message = n > 0 ? $"{n} student(s) excluded from {body.Term} {body.AcademicYear}." : "No student was excluded." });
            }
        });

        // In (year, sourceTerm) with no row at all in (year, targetTerm).
        app.MapGet("api/Basic/missing-between-terms", (SchoolStore db, string? academicYear, string? sourceTerm, string? targetTerm) =>
        {
            lock (db.Sync)
            {
                int n = 0;
                var rows = db.Enrolled(academicYear, sourceTerm)
                    .Where(e => !db.TermRows.Any(r => SchoolStore.Same(r.StudentNumber, e.Term.StudentNumber)
                        && SchoolStore.Same(r.AcademicYear, academicYear) && SchoolStore.Same(r.Term, targetTerm)))
                    .Select(e => StudentRows.TermDto(e.Term, e.Master, ++n)).ToList();
                return Results.Ok(StudentRows.Ok(rows, $"{rows.Count} student(s) missing from {targetTerm}."));
            }
        });

        // Active masters with no row in the year and term; both the class and defaultClass name sets.
        app.MapGet("api/Basic/missing-in-term", (SchoolStore db, string? academicYear, string? term) =>
        {
            lock (db.Sync)
            {
                int n = 0;
                var rows = db.Students
                    .Where(m => SchoolStore.IsActive(m.Status))
                    .Where(m => !db.TermRows.Any(r => SchoolStore.Same(r.StudentNumber, m.StudentNumber)
                        && SchoolStore.Same(r.AcademicYear, academicYear) && SchoolStore.Same(r.Term, term)))
                    .OrderBy(m => m.StudentId)
                    .Select(m =>
                    {
                        var d = StudentRows.TermDto(new TermRow
                        {
                            StudentNumber = m.StudentNumber, AcademicYear = academicYear, Term = term, Class = m.DefaultClass,
                            Stream = m.DefaultStream, Section = m.DefaultSection, House = m.DefaultHouse, Status = m.Status
                        }, m, ++n);
                        d["studentTermId"] = 0;
                        return d;
                    }).ToList();
                return Results.Ok(StudentRows.Ok(rows, $"{rows.Count} student(s) not in {term}."));
            }
        });

        app.MapGet("api/Basic/count-by-year-term", (SchoolStore db, string? academicYear, string? term) =>
        {
            lock (db.Sync)
            {
                var rows = db.Enrolled(academicYear, term, activeOnly: true);
                string Up(string? s) => (s ?? "").Trim().ToUpperInvariant();
                return Results.Ok(new
                {
                    success = true,
                    message = $"{rows.Count} student(s) in {term} {academicYear}.",
                    data = new
                    {
                        totalStudents = rows.Count,
                        byClass = rows.GroupBy(e => Up(e.Term.Class)).OrderBy(g => g.Key)
                            .Select(g => new { @class = g.Key, studentCount = g.Count() }).ToList(),
                        byClassAndStream = rows.GroupBy(e => (Class: Up(e.Term.Class), Stream: Up(e.Term.Stream))).OrderBy(g => g.Key)
                            .Select(g => new { @class = g.Key.Class, stream = g.Key.Stream, studentCount = g.Count() }).ToList()
                    }
                });
            }
        });

        // By id: only the non-null fields (SUB8 … SUB18 included). Otherwise by number, year and term.
        app.MapPost("api/students/term/upsert", (SchoolStore db, TermBody body) =>
        {
            lock (db.Sync)
            {
                var row = StudentRows.FindOrAddTermRow(db, body, body.AcademicYear, body.Term, create: true);
                if (row == null) return Results.NotFound(new { success = false, message = "Term row not found." });
                StudentRows.ApplyTerm(row, body);
                return Results.Ok(new { success = true, message = "Saved.", studentTermId = row.StudentTermId });
            }
        });

        app.MapPost("api/students/term/bulk-upsert", (SchoolStore db, TermRows body) =>
        {
            lock (db.Sync)
            {
                int n = 0;
                foreach (var b in body.Rows ?? new())
                {
                    var row = StudentRows.FindOrAddTermRow(db, b, b.AcademicYear, b.Term, create: false);
                    if (row == null) continue;
                    StudentRows.ApplyTerm(row, b, includePlace: false);
                    n++;
                }
                return Results.Ok(new { success = true, message = $"{n} row(s) updated." });
            }
        });

        // Bare array of StudentAssessmentEditDto rows.
        app.MapPost("api/students/basic/bulk", (SchoolStore db, List<TermBody> rows) =>
        {
            lock (db.Sync)
            {
                int n = SaveBasicRows(db, rows, null, null, out var errors);
                // The client reads only the status code, so a refused row makes it a 400.
                return Results.Json(new { success = errors.Count == 0, message = $"{n} row(s) saved." + string.Join(" ", errors) }, statusCode: errors.Count == 0 ? 200 : 400);
            }
        });

        // Union of {rows:[StudentBasicBulkRowDTO|StudentTermEditDTO|StudentAssessmentEditDto], academicYear, term}.
        app.MapPost("api/Basic/bulk", (SchoolStore db, TermRows body) =>
        {
            lock (db.Sync)
            {
                int n = SaveBasicRows(db, body.Rows ?? new(), body.AcademicYear, body.Term, out var errors);
                return Results.Ok(new { success = errors.Count == 0, message = $"{n} row(s) saved" + (errors.Count > 0 ? "; " + string.Join(" ", errors) : ".") });
            }
        });

        app.MapPost("api/students/basic/upsert", (SchoolStore db, StudentBody body) =>
        {
            lock (db.Sync)
            {
                var (m, created, error) = StudentRows.UpsertMaster(db, body);
                return Results.Ok(m == null
                    ? new { success = false, message = error }
                    : new { success = true, message = (string?)(created ? $"Student {m.StudentNumber} created." : $"Student {m.StudentNumber} updated.") });
            }
        });
    }

    /// <summary>
    /// Gives a student a row in the request's year and term. An existing row is left alone,
    /// except that <paramref name="reactivate"/> brings back an excluded one and
    /// <paramref name="exclude"/> marks it INACTIVE. Returns null when nothing changed.
    /// </summary>
    private static TermRow? PlaceInTerm(SchoolStore db, TermStudents req, TermStudentItem item, string status, bool reactivate, bool exclude = false)
    {
        var sn = (item.StudentNumber ?? "").Trim().ToUpperInvariant();
        if (sn.Length == 0) return null;
        var row = db.TermRows.FirstOrDefault(r => SchoolStore.Same(r.StudentNumber, sn) && SchoolStore.Same(r.AcademicYear, req.AcademicYear) && SchoolStore.Same(r.Term, req.Term));
        if (row != null)
        {
            if (exclude || (reactivate && !SchoolStore.IsActive(row.Status)))
            {
                row.Status = status.Trim().ToUpperInvariant();
                row.ModifiedDate = DateTime.Now;
                return row;
            }
            return null;
        }
        var m = db.FindStudent(sn);
        // The student's latest other term row stands for the source term.
        var source = db.TermRows.Where(r => SchoolStore.Same(r.StudentNumber, sn)).OrderByDescending(r => r.StudentTermId).FirstOrDefault();
        string? Blank(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
        return db.AddTermRow(new TermRow
        {
            StudentNumber = sn,
            AcademicYear = req.AcademicYear?.Trim(),
            Term = req.Term?.Trim(),
            Class = Blank(req.Class) ?? source?.Class ?? m?.DefaultClass,
            Stream = Blank(req.Stream) ?? source?.Stream ?? m?.DefaultStream,
            Section = Blank(item.Section) ?? source?.Section ?? m?.DefaultSection,
            House = source?.House ?? m?.DefaultHouse,
            Category = Blank(item.Category) ?? source?.Category ?? m?.Category,
            PaymentCode = Blank(item.PaymentCode) ?? source?.PaymentCode ?? m?.PaymentCode,
            Status = status.Trim().ToUpperInvariant(),
            EntryDate = DateTime.Today
        });
    }

    /// <summary>
    /// Per row: by studentTermId when above 0, otherwise by (studentNumber, year, term), creating
    /// the master and the term row when new. Names, gender, lin, house, section and entry date
    /// also go to the master.
    /// </summary>
    private static int SaveBasicRows(SchoolStore db, List<TermBody> rows, string? year, string? term, out List<string> errors)
    {
        errors = new List<string>();
        int n = 0;
        foreach (var b in rows)
        {
            var existing = b.StudentTermId is > 0 ? db.TermRows.FirstOrDefault(r => r.StudentTermId == b.StudentTermId) : null;
            var sn = existing?.StudentNumber ?? b.StudentNumber;
            if (string.IsNullOrWhiteSpace(sn)) { errors.Add($"Row {b.StudentTermId}: no such term row and no student number."); continue; }
            var (m, _, error) = StudentRows.UpsertMaster(db, new StudentBody
            {
                StudentNumber = sn, FirstName = b.FirstName, LastName = b.LastName, OtherName = b.OtherName, Gender = b.Gender,
                LIN = b.LIN, DefaultHouse = b.DefaultHouse, DefaultSection = b.DefaultSection, EntryDate = b.EntryDate,
                DefaultClass = existing == null && db.FindStudent(sn) == null ? b.Class : null,
                DefaultStream = existing == null && db.FindStudent(sn) == null ? b.Stream : null
            }, skipBlank: true);
            if (m == null) { errors.Add(error!); continue; }
            b.StudentNumber = m.StudentNumber;
            var row = existing ?? StudentRows.FindOrAddTermRow(db, b, b.AcademicYear ?? year, b.Term ?? term, create: true);
            if (row == null) { errors.Add($"{sn}: year and term are required."); continue; }
            StudentRows.ApplyTerm(row, b);
            row.EntryDate = StudentRows.ParseDate(b.EntryDate) ?? row.EntryDate;
            n++;
        }
        return n;
    }

    public sealed class TermStudents
    {
        public string? AcademicYear { get; set; }
        public string? Term { get; set; }
        public string? Class { get; set; }
        public string? Stream { get; set; }
        public List<TermStudentItem>? Students { get; set; }
    }

    public sealed class TermStudentItem
    {
        public string? StudentNumber { get; set; }
        public string? PaymentCode { get; set; }
        public string? Category { get; set; }
        public string? Section { get; set; }
        public string? Status { get; set; }
    }

    public sealed class TermRows
    {
        public string? AcademicYear { get; set; }
        public string? Term { get; set; }
        public List<TermBody>? Rows { get; set; }
    }
}
