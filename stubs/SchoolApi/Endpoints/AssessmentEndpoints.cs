// Stand-in for the school's HTTP API server (stubs/SchoolApi): its assessment routes (marks, papers, optional subjects).
using SchoolApi.Data;
using static SchoolApi.Endpoints.StudentRows;

namespace SchoolApi.Endpoints;

/// <summary>
/// Stand-in for the server's assessment routes: marks (api/Marks), papers, components and
/// subjects (api/Paper), optional subjects and class-subject configuration (api/OptionalSubjects,
/// api/Students/optional-subjects/bulk-per-student), and a plain page in place of the report
/// server's report pages (/ReportServer).
/// </summary>
public static class AssessmentEndpoints
{
    /// <summary>The report paths the Reports window asks for.</summary>
    private static readonly string[] ReportPaths = { "/AsstLowerAll", "/AsstLowerAllNSS", "/AsstLowerNSS", "/AsstUpperNSS", "/AsstAdvanced" };

    public static void MapAssessmentEndpoints(this WebApplication app)
    {
        MapMarks(app);
        MapPapers(app);
        MapOptionalSubjects(app);

        // Report pages: "?/AsstLowerAll&rs:Embed=true&rc:Toolbar=true".
        app.MapGet("ReportServer", (HttpContext ctx) =>
        {
            // Only the first query item is read as the report path, so options such as rs:Embed
            // and rc:Toolbar are ignored here and every listed report gets the same plain page,
            // whereas a report server would render the report and apply those options.
            var path = Uri.UnescapeDataString((ctx.Request.QueryString.Value ?? "").TrimStart('?').Split('&')[0]);
            var report = ReportPaths.FirstOrDefault(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase));
            if (report == null) return Results.NotFound();
            var name = report.TrimStart('/');
            return Results.Content(
                $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{name}</title></head><body style=\"font-family:sans-serif\">" +
                $"<h2>{name}</h2><p>Stand-in page: the report server is not part of this program, so report {name} is not rendered here.</p>" +
                "</body></html>", "text/html");
        });
    }

    private static void MapMarks(WebApplication app)
    {
        // One row per student × component of the subject's papers, with the stored mark or null.
        app.MapPost("api/Marks/load-grid", (SchoolStore db, GridRequest req) =>
        {
            lock (db.Sync)
            {
                var components = SubjectComponents(db, req.SubjectCode);
                var rows = new List<object>();
                foreach (var (t, m) in db.Enrolled(req.Year, req.Term, req.ClassName, req.Stream)
                             .Where(e => StatusMatches(TermStatus(e.Term, e.Master), req.Status)))
                {
                    var compulsory = string.Join(",", db.CompulsoryCodes(t.AcademicYear, t.Term, t.Class));
                    var optional = string.Join(",", SchoolStore.OptionalCodes(t));
                    foreach (var (paper, c) in components)
                        rows.Add(new
                        {
                            studentTermId = t.StudentTermId, paperId = paper.PaperId, componentId = c.ComponentId,
                            mark = db.Marks.FirstOrDefault(k => k.StudentTermId == t.StudentTermId && k.ComponentId == c.ComponentId)?.Mark,
                            studentNumber = t.StudentNumber, firstName = m?.FirstName ?? "", lastName = m?.LastName ?? "",
                            paperName = paper.PaperName, componentCode = c.ComponentCode,
                            compulsorySubjects = compulsory, selectedOptionalSubjects = optional
                        });
                }
                return Results.Ok(rows);
            }
        });

        // Upsert per (studentTermId, componentId); a null mark clears it.
        app.MapPost("api/Marks/bulk", (SchoolStore db, MarksRequest req) =>
        {
            lock (db.Sync)
            {
                // Every mark is checked first, so a rejected batch changes nothing.
                var errors = new List<string>();
                foreach (var k in req.Marks ?? new())
                {
                    var c = db.Components.FirstOrDefault(x => x.ComponentId == k.ComponentId);
                    if (c == null || !db.TermRows.Any(r => r.StudentTermId == k.StudentTermId))
                        errors.Add($"Unknown student term {k.StudentTermId} or component {k.ComponentId}.");
                    else if (k.MarkObtained is { } v && (v < 0 || (c.MaxScore is { } max && v > max)))
                        errors.Add($"Mark {v} for {c.ComponentCode} is outside 0..{c.MaxScore}.");
                }
                if (errors.Count > 0) return Results.BadRequest(new { success = false, message = string.Join(" ", errors) });
                int saved = 0, cleared = 0;
                foreach (var k in req.Marks ?? new())
                {
                    var existing = db.Marks.FirstOrDefault(x => x.StudentTermId == k.StudentTermId && x.ComponentId == k.ComponentId);
                    if (k.MarkObtained == null)
                    {
                        if (existing != null) { db.Marks.Remove(existing); cleared++; }
                    }
                    else
                    {
                        if (existing == null) db.Marks.Add(existing = new MarkRecord { StudentTermId = k.StudentTermId, ComponentId = k.ComponentId });
                        existing.Mark = k.MarkObtained.Value;
                        saved++;
                    }
                }
                return Results.Ok(new { success = true, message = $"{saved} mark(s) saved, {cleared} cleared." });
            }
        });
    }

    private static void MapPapers(WebApplication app)
    {
        app.MapGet("api/Paper/subjects", (SchoolStore db) =>
        {
            lock (db.Sync)
                return Results.Ok(Ok(db.Subjects.Where(s => s.IsActive).OrderBy(s => s.SubjectCode).Select(s => new
                {
                    subjectId = s.SubjectId, subjectCode = s.SubjectCode.ToUpperInvariant(), subjectName = s.SubjectName,
                    isCompulsory = s.IsCompulsory, isActive = s.IsActive, schoolLevel = s.SchoolLevel ?? ""
                }).ToList()));
        });

        app.MapGet("api/Paper/subject-papers", (SchoolStore db) =>
        {
            lock (db.Sync) return Results.Ok(Ok(db.Papers.OrderBy(p => p.SubjectCode).ThenBy(p => p.PaperOrder).Select(p => PaperDto(db, p)).ToList()));
        });
        app.MapGet("api/Paper/subject-papers/search", (SchoolStore db, string? subjectCode) =>
        {
            lock (db.Sync)
                return Results.Ok(Ok(db.Papers.Where(p => string.IsNullOrWhiteSpace(subjectCode) || SchoolStore.Same(p.SubjectCode, subjectCode))
                    .OrderBy(p => p.PaperOrder).ThenBy(p => p.PaperId).Select(p => PaperDto(db, p)).ToList()));
        });
        app.MapGet("api/Paper/subject-papers/{id:int}", (SchoolStore db, int id) =>
        {
            lock (db.Sync)
            {
                var p = db.Papers.FirstOrDefault(x => x.PaperId == id);
                return p == null ? Results.NotFound(Fail("Paper not found.")) : Results.Ok(Ok(PaperDto(db, p)));
            }
        });
        app.MapPost("api/Paper/subject-papers", (SchoolStore db, PaperBody b) =>
        {
            lock (db.Sync)
            {
                if (string.IsNullOrWhiteSpace(b.SubjectCode) || string.IsNullOrWhiteSpace(b.PaperName))
                    return Results.BadRequest(Fail("Subject code and paper name are required."));
                var p = db.AddPaper(new PaperRecord { CreatedDate = DateTime.Now });
                ApplyPaper(p, b);
                return Results.Ok(Ok(PaperDto(db, p), "Paper created."));
            }
        });
        app.MapPut("api/Paper/subject-papers/{id:int}", (SchoolStore db, int id, PaperBody b) =>
        {
            lock (db.Sync)
            {
                var p = db.Papers.FirstOrDefault(x => x.PaperId == id);
                if (p == null) return Results.NotFound(Fail("Paper not found."));
                ApplyPaper(p, b);
                p.ModifiedDate = DateTime.Now;
                return Results.Ok(Ok(PaperDto(db, p), "Paper updated."));
            }
        });
        // Deleting a paper deletes its components and their marks.
        app.MapDelete("api/Paper/subject-papers/{id:int}", (SchoolStore db, int id) =>
        {
            lock (db.Sync)
            {
                if (db.Papers.RemoveAll(x => x.PaperId == id) == 0) return Results.NotFound(Fail("Paper not found."));
                foreach (var c in db.Components.Where(c => c.PaperId == id).ToList()) RemoveComponent(db, c.ComponentId);
                return Results.Ok(Ok<object?>(null, "Paper deleted."));
            }
        });

        // Paper components (PaperComponent shape, wrapped).
        app.MapGet("api/Paper/components", (SchoolStore db) =>
        {
            lock (db.Sync) return Results.Ok(Ok(db.Components.OrderBy(c => c.PaperId).ThenBy(c => c.ComponentId).Select(ComponentDto).ToList()));
        });
        app.MapGet("api/Paper/components/search", (SchoolStore db, int? paperId, string? componentCode) =>
        {
            lock (db.Sync)
                return Results.Ok(Ok(db.Components
                    .Where(c => paperId == null || c.PaperId == paperId)
                    .Where(c => string.IsNullOrWhiteSpace(componentCode) || SchoolStore.Same(c.ComponentCode, componentCode))
                    .OrderBy(c => c.PaperId).ThenBy(c => c.ComponentId).Select(ComponentDto).ToList()));
        });
        app.MapGet("api/Paper/components/{id:int}", (SchoolStore db, int id) =>
        {
            lock (db.Sync)
            {
                var c = db.Components.FirstOrDefault(x => x.ComponentId == id);
                return c == null ? Results.NotFound(Fail("Component not found.")) : Results.Ok(Ok(ComponentDto(c)));
            }
        });

        IResult CreateComponent(SchoolStore db, ComponentBody b)
        {
            lock (db.Sync)
            {
                if (!db.Papers.Any(p => p.PaperId == b.PaperId) || string.IsNullOrWhiteSpace(b.ComponentCode))
                    return Results.BadRequest(Fail("An existing paper and a component code are required."));
                var c = db.AddComponent(new ComponentRecord { CreatedDate = DateTime.Now });
                ApplyComponent(c, b);
                return Results.Ok(Ok(ComponentDto(c), "Component created."));
            }
        }
        IResult UpdateComponent(SchoolStore db, int id, ComponentBody b)
        {
            lock (db.Sync)
            {
                var c = db.Components.FirstOrDefault(x => x.ComponentId == id);
                if (c == null) return Results.NotFound(Fail("Component not found."));
                ApplyComponent(c, b);
                c.ModifiedDate = DateTime.Now;
                return Results.Ok(Ok(ComponentDto(c), "Component updated."));
            }
        }
        IResult DeleteComponent(SchoolStore db, int id)
        {
            lock (db.Sync)
                return RemoveComponent(db, id) ? Results.Ok(Ok<object?>(null, "Component deleted.")) : Results.NotFound(Fail("Component not found."));
        }
        app.MapPost("api/Paper/components", CreateComponent);
        app.MapPut("api/Paper/components/{id:int}", UpdateComponent);
        app.MapDelete("api/Paper/components/{id:int}", DeleteComponent);
    }

    private static void MapOptionalSubjects(WebApplication app)
    {
        // Active term students of a class with CSVs of compulsory and selected optional codes.
        app.MapGet("api/OptionalSubjects/load-subjects", (SchoolStore db, string? academicYear, string? term, string? @class) =>
        {
            lock (db.Sync)
            {
                var compulsory = string.Join(",", db.CompulsoryCodes(academicYear, term, @class));
                int n = 0;
                return Results.Ok(db.Enrolled(academicYear, term, @class).Where(e => IsActiveTerm(e.Term, e.Master)).Select(e =>
                {
                    var optional = SchoolStore.OptionalCodes(e.Term);
                    return new
                    {
                        rowNum = ++n, studentTermId = e.Term.StudentTermId, studentNumber = e.Term.StudentNumber,
                        firstName = e.Master?.FirstName, lastName = e.Master?.LastName, otherName = e.Master?.OtherName,
                        compulsorySubjects = compulsory, selectedOptionalSubjects = string.Join(",", optional), optionalCount = optional.Count
                    };
                }).ToList());
            }
        });

        app.MapGet("api/OptionalSubjects/class-subjects", (SchoolStore db, string? academicYear, string? term, string? @class) =>
        {
            lock (db.Sync)
                return Results.Ok(db.ClassConfig(academicYear, term, @class).Select(c => new
                {
                    subjectCode = c.SubjectCode, subjectName = c.SubjectName ?? db.FindSubject(c.SubjectCode)?.SubjectName ?? c.SubjectCode,
                    subjectType = c.IsCompulsory ? "Compulsory" : "Optional", isCompulsory = c.IsCompulsory, maxStudents = c.MaxStudents
                }).ToList());
        });

        // Replaces the configuration of (year, term, class); an empty list clears it.
        app.MapPost("api/OptionalSubjects/configure-class", (SchoolStore db, ClassConfigRequest req) =>
        {
            lock (db.Sync)
            {
                if (string.IsNullOrWhiteSpace(req.AcademicYear) || string.IsNullOrWhiteSpace(req.Term) || string.IsNullOrWhiteSpace(req.Class))
                    return Results.BadRequest(new { success = false, message = "Year, term and class are required." });
                db.ClassSubjects.RemoveAll(c => SchoolStore.Same(c.AcademicYear, req.AcademicYear) && SchoolStore.Same(c.Term, req.Term) && SchoolStore.Same(c.Class, req.Class));
                foreach (var s in (req.Subjects ?? new()).Where(s => !string.IsNullOrWhiteSpace(s.SubjectCode)).GroupBy(s => s.SubjectCode!.Trim().ToUpperInvariant()).Select(g => g.Last()))
                    db.ClassSubjects.Add(new ClassSubjectRecord
                    {
                        AcademicYear = req.AcademicYear.Trim(), Term = req.Term.Trim(), Class = req.Class.Trim(), Stream = req.Stream,
                        SubjectCode = s.SubjectCode!.Trim().ToUpperInvariant(),
                        SubjectName = s.SubjectName ?? db.FindSubject(s.SubjectCode)?.SubjectName,
                        IsCompulsory = s.IsCompulsory, MaxStudents = s.MaxStudents
                    });
                return Results.Ok(new { success = true, message = $"{db.ClassConfig(req.AcademicYear, req.Term, req.Class).Count} subject(s) configured." });
            }
        });

        // The class's optional subjects, flagged with the student's selection.
        app.MapGet("api/OptionalSubjects/available-subjects", (SchoolStore db, int studentTermId, string? @class, string? academicYear, string? term, string? stream) =>
        {
            lock (db.Sync)
            {
                var row = db.TermRows.FirstOrDefault(r => r.StudentTermId == studentTermId);
                var selected = row == null ? new List<string>() : SchoolStore.OptionalCodes(row);
                return Results.Ok(OptionalChoices(db, academicYear ?? row?.AcademicYear, term ?? row?.Term, @class ?? row?.Class, selected)
                    .Select(c => new { subjectCode = c.Code, subjectName = c.Name, isSelected = c.Selected }).ToList());
            }
        });

        app.MapPost("api/OptionalSubjects/save-student-subjects", (SchoolStore db, StudentSubjectsRequest req) =>
        {
            lock (db.Sync)
            {
                var row = db.TermRows.FirstOrDefault(r => r.StudentTermId == req.StudentTermId);
                if (row == null) return Results.NotFound(new { success = false, message = "Term row not found." });
                SchoolStore.SetOptionalCodes(row, req.SubjectCodes ?? new());
                return Results.Ok(new { success = true, message = "Optional subjects saved." });
            }
        });

        // students[]: a code per selected subject; replaces each listed student's set.
        app.MapPut("api/Students/optional-subjects/bulk-per-student", (SchoolStore db, BulkOptionalRequest req) =>
        {
            lock (db.Sync)
            {
                int saved = 0;
                var missing = new List<string>();
                void Each(IEnumerable<IGrouping<string, OptionalRow>> groups, Action<TermRow, List<OptionalRow>> apply)
                {
                    foreach (var g in groups)
                    {
                        var row = FindTermRow(db, g.Key, req.AcademicYear, req.Term);
                        if (row == null) { missing.Add(g.Key); continue; }
                        apply(row, g.ToList());
                        saved++;
                    }
                }
                Each((req.Students ?? new()).Where(s => !string.IsNullOrWhiteSpace(s.StudentNumber)).GroupBy(s => s.StudentNumber!.Trim()),
                    (row, items) => SchoolStore.SetOptionalCodes(row, items.Where(i => i.Confirm != false).Select(i => i.SubjectCode ?? "")));
                return Results.Ok(new
                {
                    success = missing.Count == 0,
                    message = $"{saved} student(s) saved." + (missing.Count > 0 ? $" Not in {req.Term} {req.AcademicYear}: {string.Join(", ", missing)}." : "")
                });
            }
        });
    }

    // ---- helpers ----

    private static bool IsActiveTerm(TermRow t, MasterStudent? m) => SchoolStore.IsActive(TermStatus(t, m));

    private static TermRow? FindTermRow(SchoolStore db, string? studentNumber, string? year, string? term) =>
        db.TermRows.FirstOrDefault(r => SchoolStore.Same(r.StudentNumber, studentNumber) && SchoolStore.Same(r.AcademicYear, year) && SchoolStore.Same(r.Term, term));

    /// <summary>
    /// The optional subjects open to a class (its configured optional rows, or the school's
    /// non-compulsory subjects when none is configured), plus any the student already holds.
    /// </summary>
    private static List<(string Code, string Name, bool Selected)> OptionalChoices(SchoolStore db, string? year, string? term, string? className, List<string> selected)
    {
        var config = db.ClassConfig(year, term, className);
        var codes = (config.Count > 0
                ? config.Where(c => !c.IsCompulsory).Select(c => c.SubjectCode)
                : db.Subjects.Where(s => !s.IsCompulsory && s.IsActive).Select(s => s.SubjectCode))
            .Select(c => c.ToUpperInvariant()).Concat(selected).Distinct().ToList();
        return codes.Select(c => (c, config.FirstOrDefault(x => SchoolStore.Same(x.SubjectCode, c))?.SubjectName ?? db.FindSubject(c)?.SubjectName ?? c,
            selected.Contains(c))).ToList();
    }

    /// <summary>The active papers of a subject and their components, in paper then component order.</summary>
    private static List<(PaperRecord Paper, ComponentRecord Component)> SubjectComponents(SchoolStore db, string? subjectCode) =>
        db.Papers.Where(p => p.IsActive && SchoolStore.Same(p.SubjectCode, subjectCode)).OrderBy(p => p.PaperId)
            .SelectMany(p => db.Components.Where(c => c.PaperId == p.PaperId && c.IsActive).OrderBy(c => c.ComponentId).Select(c => (p, c)))
            .ToList();

    private static bool RemoveComponent(SchoolStore db, int id)
    {
        db.Marks.RemoveAll(k => k.ComponentId == id);
        return db.Components.RemoveAll(c => c.ComponentId == id) > 0;
    }

    private static object PaperDto(SchoolStore db, PaperRecord p) => new
    {
        paperId = p.PaperId, subjectCode = p.SubjectCode, paperName = p.PaperName, paperOrder = p.PaperOrder, isActive = p.IsActive,
        createdDate = p.CreatedDate, modifiedDate = p.ModifiedDate, username = p.Username ?? "",
        paperComponents = db.Components.Where(c => c.PaperId == p.PaperId).OrderBy(c => c.ComponentId).Select(ComponentDto).ToList()
    };

    /// <summary>The PaperComponent shape.</summary>
    private static object ComponentDto(ComponentRecord c) => new
    {
        componentId = c.ComponentId, paperId = c.PaperId, componentCode = c.ComponentCode, maxScore = c.MaxScore, isActive = c.IsActive,
        createdDate = c.CreatedDate, modifiedDate = c.ModifiedDate, username = c.Username ?? ""
    };

    private static void ApplyPaper(PaperRecord p, PaperBody b)
    {
        p.SubjectCode = (b.SubjectCode ?? p.SubjectCode).Trim().ToUpperInvariant();
        p.PaperName = (b.PaperName ?? p.PaperName).Trim();
        p.PaperOrder = b.PaperOrder ?? p.PaperOrder;
        p.IsActive = b.IsActive ?? p.IsActive;
        p.Username = string.IsNullOrWhiteSpace(b.Username) ? p.Username : b.Username;
    }

    private static void ApplyComponent(ComponentRecord c, ComponentBody b)
    {
        c.PaperId = b.PaperId ?? c.PaperId;
        c.ComponentCode = (b.ComponentCode ?? c.ComponentCode).Trim().ToUpperInvariant();
        c.MaxScore = b.MaxScore ?? c.MaxScore;
        c.IsActive = b.IsActive ?? c.IsActive;
        c.Username = string.IsNullOrWhiteSpace(b.Username) ? c.Username : b.Username;
    }

    // ---- request bodies ----

    public sealed class GridRequest
    {
        public string? Year { get; set; }
        public string? Term { get; set; }
        public string? ClassName { get; set; }
        public string? Stream { get; set; }
        public string? SubjectCode { get; set; }
        public string? Status { get; set; }
    }

    public sealed class MarksRequest
    {
        public List<MarkItem>? Marks { get; set; }
    }

    public sealed class MarkItem
    {
        public int StudentTermId { get; set; }
        public int ComponentId { get; set; }
        public decimal? MarkObtained { get; set; }
    }

    public sealed class PaperBody
    {
        public string? SubjectCode { get; set; }
        public string? PaperName { get; set; }
        public int? PaperOrder { get; set; }
        public bool? IsActive { get; set; }
        public string? Username { get; set; }
    }

    public sealed class ComponentBody
    {
        public int? PaperId { get; set; }
        public string? ComponentCode { get; set; }
        public decimal? MaxScore { get; set; }
        public bool? IsActive { get; set; }
        public string? Username { get; set; }
    }

    public sealed class ClassConfigRequest
    {
        public string? AcademicYear { get; set; }
        public string? Term { get; set; }
        public string? Class { get; set; }
        public string? Stream { get; set; }
        public List<ClassConfigItem>? Subjects { get; set; }
    }

    public sealed class ClassConfigItem
    {
        public string? SubjectCode { get; set; }
        public string? SubjectName { get; set; }
        public bool IsCompulsory { get; set; }
        public int? MaxStudents { get; set; }
    }

    public sealed class StudentSubjectsRequest
    {
        public int StudentTermId { get; set; }
        public List<string>? SubjectCodes { get; set; }
    }

    public sealed class BulkOptionalRequest
    {
        public string? AcademicYear { get; set; }
        public string? Term { get; set; }
        public string? Class { get; set; }
        public string? Stream { get; set; }
        public List<OptionalRow>? Students { get; set; }
    }

    public sealed class OptionalRow
    {
        public string? StudentNumber { get; set; }
        public string? SubjectCode { get; set; }
        public bool? Confirm { get; set; }
    }
}
