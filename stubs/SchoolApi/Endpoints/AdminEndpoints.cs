// Stand-in for the school's HTTP API server (stubs/SchoolApi): its admin routes and the update server.
using System.Text.RegularExpressions;
using SchoolApi.Data;
using static SchoolApi.Endpoints.StudentRows;

namespace SchoolApi.Endpoints;

/// <summary>
/// Stands in for the school API's admin routes (api/Admin, read by AdminApiClient): users,
/// grade scales, subjects, holidays, report comments and term settings. Also stands in for the
/// update server read by UpdateService (api/update), which answers from the installer files in
/// the folder named by "Updates:Folder" in schoolapi.settings.json.
/// </summary>
public static class AdminEndpoints
{
    public static void MapAdminEndpoints(this WebApplication app)
    {
        var api = app.MapGroup("api/Admin");

        // ---- users
        api.MapGet("users", (SchoolStore db, string? search, string? role, string? department) =>
        {
            lock (db.Sync)
            {
                var users = db.Users
                    .Where(u => string.IsNullOrWhiteSpace(search)
                                || u.Username.Contains(search.Trim(), StringComparison.OrdinalIgnoreCase)
                                || u.FullName.Contains(search.Trim(), StringComparison.OrdinalIgnoreCase))
                    .Where(u => string.IsNullOrWhiteSpace(role) || SchoolStore.Same(u.Role, role))
                    .Where(u => string.IsNullOrWhiteSpace(department) || SchoolStore.Same(u.Department, department))
                    .OrderBy(u => u.Username).ToList();
                return Results.Ok(Ok(users));
            }
        });

        api.MapPost("users/{id:int}/approve", (SchoolStore db, int id) =>
        {
            lock (db.Sync)
            {
                var user = db.Users.FirstOrDefault(u => u.Id == id);
                if (user == null) return Results.NotFound(Fail($"User {id} not found."));
                user.Status = "Active";
                return Results.Ok(Ok(true, $"{user.Username} approved."));
            }
        });

        // ---- grade scales
        api.MapGet("grade-scales", (SchoolStore db) =>
        {
            lock (db.Sync) return Results.Ok(Ok(db.GradeScales.OrderByDescending(g => g.MinMark).ToList()));
        });

        api.MapPost("grade-scales", (SchoolStore db, GradeScaleRecord body) =>
        {
            lock (db.Sync)
            {
                if (body.MinMark > body.MaxMark) return Results.BadRequest(Fail("Minimum mark is above maximum mark."));
                if (body.GradeId == 0)
                {
                    body.GradeId = db.NextGradeId();
                    db.GradeScales.Add(body);
                    return Results.Ok(Ok(body.GradeId, "Grade added."));
                }
                var index = db.GradeScales.FindIndex(g => g.GradeId == body.GradeId);
                if (index < 0) return Results.NotFound(Fail($"Grade {body.GradeId} not found."));
                db.GradeScales[index] = body;
                return Results.Ok(Ok(body.GradeId, "Grade updated."));
            }
        });

        api.MapDelete("grade-scales/{id:int}", (SchoolStore db, int id) =>
        {
            lock (db.Sync) return Removed(db.GradeScales.RemoveAll(g => g.GradeId == id), "Grade", id);
        });

        // ---- subjects
        api.MapGet("subjects", (SchoolStore db) =>
        {
            lock (db.Sync) return Results.Ok(Ok(db.Subjects.OrderBy(s => s.SubjectCode).ToList()));
        });

        api.MapPost("subjects", (SchoolStore db, SubjectRecord body) =>
        {
            lock (db.Sync)
            {
                body.SubjectCode = (body.SubjectCode ?? "").Trim().ToUpperInvariant();
                if (body.SubjectId == 0)
                {
                    if (body.SubjectCode == "") return Results.BadRequest(Fail("Subject code is required."));
                    if (db.Subjects.Any(s => SchoolStore.Same(s.SubjectCode, body.SubjectCode)))
                        return Results.BadRequest(Fail($"Subject code {body.SubjectCode} already exists."));
                    db.AddSubject(body);
                    return Results.Ok(Ok(body.SubjectId, "Subject added."));
                }
                var subject = db.Subjects.FirstOrDefault(s => s.SubjectId == body.SubjectId);
                if (subject == null) return Results.NotFound(Fail($"Subject {body.SubjectId} not found."));
                subject.SubjectName = body.SubjectName;
                subject.IsCompulsory = body.IsCompulsory;
                subject.IsActive = body.IsActive;
                return Results.Ok(Ok(subject.SubjectId, "Subject updated."));
            }
        });

        api.MapDelete("subjects/{id:int}", (SchoolStore db, int id) =>
        {
            lock (db.Sync) return Removed(db.Subjects.RemoveAll(s => s.SubjectId == id), "Subject", id);
        });

        // ---- holidays
        api.MapGet("holidays", (SchoolStore db) =>
        {
            lock (db.Sync) return Results.Ok(Ok(db.Holidays.OrderBy(h => h.StartDate).ToList()));
        });

        api.MapPost("holidays", (SchoolStore db, HolidayRecord body) =>
        {
            lock (db.Sync)
            {
                if (body.EndDate < body.StartDate) return Results.BadRequest(Fail("End date is before start date."));
                if (body.Id == 0)
                {
                    body.Id = db.NextHolidayId();
                    db.Holidays.Add(body);
                    return Results.Ok(Ok(body.Id, "Holiday added."));
                }
                var holiday = db.Holidays.FirstOrDefault(h => h.Id == body.Id);
                if (holiday == null) return Results.NotFound(Fail($"Holiday {body.Id} not found."));
                holiday.AcademicYear = body.AcademicYear;
                holiday.Title = body.Title;
                holiday.Description = body.Description;
                holiday.StartDate = body.StartDate;
                holiday.EndDate = body.EndDate;
                holiday.Type = body.Type;
                return Results.Ok(Ok(holiday.Id, "Holiday updated."));
            }
        });

        api.MapDelete("holidays/{id:int}", (SchoolStore db, int id) =>
        {
            lock (db.Sync) return Removed(db.Holidays.RemoveAll(h => h.Id == id), "Holiday", id);
        });

        // ---- report comments
        api.MapGet("comments", (SchoolStore db) =>
        {
            lock (db.Sync)
                return Results.Ok(Ok(db.Comments.OrderBy(c => c.CommentType).ThenByDescending(c => c.MinMark).ThenBy(c => c.Id).ToList()));
        });

        api.MapPost("comments", (SchoolStore db, CommentRecord body) =>
        {
            lock (db.Sync)
            {
                if (body.Id == 0)
                {
                    body.Id = db.NextCommentId();
                    db.Comments.Add(body);
                    return Results.Ok(Ok(body.Id, "Comment added."));
                }
                var comment = db.Comments.FirstOrDefault(c => c.Id == body.Id);
                if (comment == null) return Results.NotFound(Fail($"Comment {body.Id} not found."));
                // The client does not send the condition fields; keep the stored ones then.
                if (string.IsNullOrEmpty(body.ConditionType)) body.ConditionType = comment.ConditionType;
                if (string.IsNullOrEmpty(body.ConditionValue)) body.ConditionValue = comment.ConditionValue;
                db.Comments[db.Comments.IndexOf(comment)] = body;
                return Results.Ok(Ok(body.Id, "Comment updated."));
            }
        });

        api.MapDelete("comments/{id:int}", (SchoolStore db, int id) =>
        {
            lock (db.Sync) return Removed(db.Comments.RemoveAll(c => c.Id == id), "Comment", id);
        });

        // ---- term settings, keyed by (academicYear, term)
        api.MapGet("term-settings", (SchoolStore db) =>
        {
            lock (db.Sync)
                return Results.Ok(Ok(db.TermSettings.OrderBy(t => t.AcademicYear).ThenBy(t => SchoolStore.TermIndex(t.Term)).ToList()));
        });

        api.MapPost("term-settings", (SchoolStore db, TermSettingsRecord body) =>
        {
            lock (db.Sync)
            {
                if (string.IsNullOrWhiteSpace(body.AcademicYear) || string.IsNullOrWhiteSpace(body.Term))
                    return Results.BadRequest(Fail("Academic year and term are required."));
                var row = db.TermSettings.FirstOrDefault(t => SchoolStore.Same(t.AcademicYear, body.AcademicYear) && SchoolStore.Same(t.Term, body.Term));
                if (row == null)
                    db.TermSettings.Add(row = new TermSettingsRecord { TermId = db.NextTermSettingsId(), AcademicYear = body.AcademicYear.Trim(), Term = body.Term.Trim(), IsActive = true });
                row.StartDate = body.StartDate;
                row.EndDate = body.EndDate;
                row.ClosingDate = body.ClosingDate;
                return Results.Ok(Ok(row.TermId, "Term settings saved."));
            }
        });

        api.MapDelete("term-settings", (SchoolStore db, string? academicYear, string? term) =>
        {
            lock (db.Sync)
            {
                var removed = db.TermSettings.RemoveAll(t => SchoolStore.Same(t.AcademicYear, academicYear) && SchoolStore.Same(t.Term, term));
                return removed == 0
                    ? Results.NotFound(Fail($"No term settings for {academicYear} {term}."))
                    : Results.Ok(Ok(true, "Term settings deleted."));
            }
        });

        // ---- update server (bare answers, as UpdateService reads them)
        app.MapGet("api/update", (SchoolStore db, HttpRequest request) =>
        {
            var latest = Installers(db).OrderByDescending(i => i.Version).ThenByDescending(i => i.File.LastWriteTime).FirstOrDefault();
            if (latest == null)
                return Results.Ok(new { success = false, message = "No installer available." });
            var name = latest.File.Name;
            return Results.Ok(new
            {
                success = true,
                product = name[..latest.VersionStart].TrimEnd('_', '-', ' ', '.', 'v', 'V'),
                latestVersion = latest.VersionText,
                releaseNotes = db.Configuration["Updates:ReleaseNotes"] ?? "",
                mandatory = db.Configuration.GetValue<bool>("Updates:Mandatory"),
                fileSize = latest.File.Length,
                publishedDate = latest.File.LastWriteTime,
                fileName = name,
                downloadUrl = $"{request.Scheme}://{request.Host}{request.PathBase}/api/update/download/{Uri.EscapeDataString(name)}"
            });
        });

        app.MapGet("api/update/download/{fileName}", (SchoolStore db, string fileName) =>
        {
            var installer = Installers(db).FirstOrDefault(i => string.Equals(i.File.Name, fileName, StringComparison.OrdinalIgnoreCase));
            return installer == null
                ? Results.NotFound()
                : Results.File(installer.File.FullName, "application/octet-stream", installer.File.Name);
        });
    }

    private sealed record Installer(FileInfo File, string VersionText, Version Version, int VersionStart);

    /// <summary>Files in the update folder whose names carry a version (1–4 numeric parts), e.g. Setup_1.0.2.exe.</summary>
    private static List<Installer> Installers(SchoolStore db)
    {
        var folder = db.Configuration["Updates:Folder"];
        if (string.IsNullOrWhiteSpace(folder)) return new();
        folder = Path.IsPathRooted(folder) ? folder : Path.Combine(AppContext.BaseDirectory, folder);
        if (!Directory.Exists(folder)) return new();
        var list = new List<Installer>();
        foreach (var file in new DirectoryInfo(folder).GetFiles())
        {
            var match = Regex.Matches(Path.GetFileNameWithoutExtension(file.Name), @"\d+(\.\d+){0,3}").LastOrDefault();
            if (match == null) continue;
            list.Add(new Installer(file, match.Value, NormalizeVersion(match.Value), match.Index));
        }
        return list;
    }

    /// <summary>Pads a version to four parts the way UpdateService compares them ("1.0" → 1.0.0.0).</summary>
    private static Version NormalizeVersion(string version)
    {
        var parts = version.Split('.').ToList();
        while (parts.Count < 4) parts.Add("0");
        return Version.TryParse(string.Join('.', parts), out var v) ? v : new Version(0, 0, 0, 0);
    }

    private static IResult Removed(int count, string what, int id) =>
        count == 0 ? Results.NotFound(Fail($"{what} {id} not found.")) : Results.Ok(Ok(true, $"{what} deleted."));
}
