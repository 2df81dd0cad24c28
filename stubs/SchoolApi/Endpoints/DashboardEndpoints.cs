// Stand-in for the school's HTTP API server (stubs/SchoolApi): its dashboard routes.
using SchoolApi.Data;

namespace SchoolApi.Endpoints;

/// <summary>
/// Stand-in for the server's dashboard routes: master-wide counts (api/dashboard/*) and counts
/// of one year and term (api/students/dashboard/*).
/// </summary>
public static class DashboardEndpoints
{
    public static void MapDashboardEndpoints(this WebApplication app)
    {
        app.MapGet("api/dashboard/stats", (SchoolStore db) =>
        {
            lock (db.Sync)
            {
                var today = DateTime.Today;
                return Results.Ok(new
                {
                    totalStudents = db.Students.Count,
                    activeStudents = db.Students.Count(s => SchoolStore.IsActive(s.Status)),
                    inactiveStudents = db.Students.Count(s => !SchoolStore.IsActive(s.Status)),
                    maleStudents = db.Students.Count(s => SchoolStore.Same(s.Gender, "MALE")),
                    femaleStudents = db.Students.Count(s => SchoolStore.Same(s.Gender, "FEMALE")),
                    admissionsToday = db.Students.Count(s => s.EntryDate?.Date == today),
                    admissionsThisMonth = db.Students.Count(s => s.EntryDate is { } d && d.Year == today.Year && d.Month == today.Month)
                });
            }
        });

        // Students by entry year (or, without an entry date, the year of their first term row).
        app.MapGet("api/dashboard/enrollment-by-year", (SchoolStore db) =>
        {
            lock (db.Sync)
            {
                int? Year(MasterStudent s) => s.EntryDate?.Year ?? db.TermRows
                    .Where(r => SchoolStore.Same(r.StudentNumber, s.StudentNumber))
                    .Select(r => int.TryParse(r.AcademicYear, out var y) ? y : (int?)null).Where(y => y != null).Min();
                return Results.Ok(db.Students.Select(Year).Where(y => y != null).GroupBy(y => y!.Value).OrderBy(g => g.Key)
                    .Select(g => new { academicYear = g.Key, enrollmentCount = g.Count() }).ToList());
            }
        });

        app.MapGet("api/dashboard/students-by-class", (SchoolStore db) =>
        {
            lock (db.Sync)
                return Results.Ok(ActiveBy(db, s => s.DefaultClass).Select(g => new { className = g.Key, studentCount = g.Count }).ToList());
        });

        app.MapGet("api/dashboard/students-by-stream", (SchoolStore db) =>
        {
            lock (db.Sync)
                return Results.Ok(ActiveBy(db, s => s.DefaultStream).Select(g => new { stream = g.Key, studentCount = g.Count }).ToList());
        });

        // Summary of a year and term (TestConnectionAsync only reads the status).
        app.MapGet("api/students/dashboard", (SchoolStore db, string? academicYear, string? term) =>
        {
            lock (db.Sync)
            {
                var rows = db.Enrolled(academicYear, term, activeOnly: true);
                return Results.Ok(new { academicYear, term, totalStudents = rows.Count, classes = rows.Select(e => Up(e.Term.Class)).Distinct().Count() });
            }
        });

        app.MapGet("api/students/dashboard/total", (SchoolStore db, string? academicYear, string? term) =>
        {
            lock (db.Sync) return Results.Ok(new { totalStudents = db.Enrolled(academicYear, term, activeOnly: true).Count });
        });

        app.MapGet("api/students/dashboard/by-class", (SchoolStore db, string? academicYear, string? term) =>
        {
            lock (db.Sync)
            {
                var rows = db.Enrolled(academicYear, term, activeOnly: true);
                return Results.Ok(rows.GroupBy(e => Up(e.Term.Class)).OrderBy(g => g.Key).Select(g => new
                {
                    className = g.Key,
                    totalStudents = g.Count(),
                    percentage = Math.Round(100.0 * g.Count() / rows.Count, 1)
                }).ToList());
            }
        });

        app.MapGet("api/students/dashboard/by-stream", (SchoolStore db, string? academicYear, string? term) =>
        {
            lock (db.Sync)
                return Results.Ok(db.Enrolled(academicYear, term, activeOnly: true)
                    .GroupBy(e => (Class: Up(e.Term.Class), Stream: Up(e.Term.Stream))).OrderBy(g => g.Key)
                    .Select(g => new { @class = g.Key.Class, stream = g.Key.Stream, studentCount = g.Count() }).ToList());
        });

        app.MapGet("api/students/dashboard/by-section", (SchoolStore db, string? academicYear, string? term) =>
        {
            lock (db.Sync)
                return Results.Ok(db.Enrolled(academicYear, term, activeOnly: true)
                    .GroupBy(e => (Class: Up(e.Term.Class), Section: Up(e.Term.Section ?? e.Master?.DefaultSection))).OrderBy(g => g.Key)
                    .Select(g => new { @class = g.Key.Class, section = g.Key.Section, studentCount = g.Count() }).ToList());
        });
    }

    private static string Up(string? s) => (s ?? "").Trim().ToUpperInvariant();

    /// <summary>Active master students grouped by an upper-cased field; blank values are left out.</summary>
    private static List<(string Key, int Count)> ActiveBy(SchoolStore db, Func<MasterStudent, string?> field) =>
        db.Students.Where(s => SchoolStore.IsActive(s.Status) && !string.IsNullOrWhiteSpace(field(s)))
            .GroupBy(s => Up(field(s))).OrderBy(g => g.Key).Select(g => (g.Key, g.Count())).ToList();
}
