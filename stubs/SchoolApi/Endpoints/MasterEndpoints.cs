// Stand-in for the school's HTTP API server (stubs/SchoolApi): its student-master routes.
using SchoolApi.Data;
using static SchoolApi.Endpoints.StudentRows;

namespace SchoolApi.Endpoints;

/// <summary>
/// Stand-in for the server's student-master routes (api/Master/*, api/students/master/*,
/// api/students/basic/all) and the term-register load (api/students/term/load).
/// </summary>
public static class MasterEndpoints
{
    public static void MapMasterEndpoints(this WebApplication app)
    {
        // Keyset paging: studentId > lastStudentId, ascending, at most pageSize rows.
        app.MapGet("api/Master/fast", (SchoolStore db, int? lastStudentId, int? pageSize, string? search, string? status) =>
        {
            lock (db.Sync)
            {
                return Results.Ok(db.Students
                    .Where(s => s.StudentId > (lastStudentId ?? 0))
                    .Where(s => StudentRows.StatusMatches(s.Status, status))
                    .Where(s => StudentRows.MatchesSearch(s, s.StudentNumber, search))
                    .OrderBy(s => s.StudentId)
                    .Take(pageSize is > 0 ? pageSize.Value : 50)
                    .Select(StudentRows.MasterDto)
                    .ToList());
            }
        });

        // Never 404s: the client would fall back to probe/PUT/POST routes.
        IResult Upsert(SchoolStore db, StudentBody body)
        {
            lock (db.Sync)
            {
                var (m, created, error) = StudentRows.UpsertMaster(db, body);
                if (m == null) return Results.Ok(new { success = false, message = error, studentNumber = body.StudentNumber, operation = (string?)null });
                return Results.Ok(new
                {
                    success = true,
                    message = created ? $"Student {m.StudentNumber} created." : $"Student {m.StudentNumber} updated.",
                    studentNumber = m.StudentNumber,
                    studentId = m.StudentId,
                    operation = created ? "CREATE" : "UPDATE"
                });
            }
        }
        app.MapPost("api/Master/upsert", Upsert);
        app.MapPost("api/students/master/upsert", Upsert);

        app.MapGet("api/students/master/load", (SchoolStore db) =>
        {
            lock (db.Sync) return Results.Ok(db.Students.OrderBy(s => s.StudentId).Select(StudentRows.MasterDto).ToList());
        });

        // Soft delete: the student becomes INACTIVE.
        IResult SetStatus(SchoolStore db, string studentNumber, string status)
        {
            lock (db.Sync)
            {
                var m = db.FindStudent(studentNumber);
                if (m == null) return Results.NotFound(new { success = false, message = $"Student {studentNumber} not found." });
                m.Status = status;
                return Results.Ok(new { success = true, message = $"Student {m.StudentNumber} is now {status}." });
            }
        }
        app.MapDelete("api/students/master/by-number/{studentNumber}", (SchoolStore db, string studentNumber) => SetStatus(db, studentNumber, "INACTIVE"));
        app.MapPut("api/Students/master/activate/by-number/{studentNumber}", (SchoolStore db, string studentNumber) => SetStatus(db, studentNumber, "ACTIVE"));

        // Bulk master save: blank status and null fields are left as they are.
        app.MapPut("api/students/master/bulk", (SchoolStore db, BulkStudents body) =>
        {
            lock (db.Sync)
            {
                int created = 0, updated = 0;
                var errors = new List<string>();
                foreach (var row in body.Rows ?? new())
                {
                    var (m, isNew, error) = StudentRows.UpsertMaster(db, row, skipBlank: true);
                    if (m == null) errors.Add(error!);
                    else if (isNew) created++;
                    else updated++;
                }
                return Results.Ok(new
                {
                    success = errors.Count == 0,
                    message = $"{created} created, {updated} updated" + (errors.Count > 0 ? "; " + string.Join(" ", errors) : ".")
                });
            }
        });

        // Students of a year and term (MasterStudentData rows); without both, the master list.
        app.MapGet("api/students/basic/all", (SchoolStore db, string? academicYear, string? term, string? @class, string? stream, string? status) =>
        {
            lock (db.Sync)
            {
                if (string.IsNullOrWhiteSpace(academicYear) || string.IsNullOrWhiteSpace(term))
                    return Results.Ok(db.Students
                        .Where(s => string.IsNullOrWhiteSpace(@class) || SchoolStore.Same(s.DefaultClass, @class))
                        .Where(s => string.IsNullOrWhiteSpace(stream) || SchoolStore.Same(s.DefaultStream, stream))
                        .Where(s => StudentRows.StatusMatches(s.Status, status))
                        .OrderBy(s => s.StudentId).Select(StudentRows.MasterDto).ToList());
                return Results.Ok(db.Enrolled(academicYear, term, @class, stream)
                    .Where(e => e.Master != null && StudentRows.StatusMatches(StudentRows.TermStatus(e.Term, e.Master), status))
                    .Select(e => StudentRows.MasterDto(e.Master!)).ToList());
            }
        });

        // Term students as a bare array; a blank class means all classes.
        app.MapGet("api/students/term/load", (SchoolStore db, string? academicYear, string? term, string? @class, string? stream, string? status) =>
        {
            lock (db.Sync)
            {
                int n = 0;
                return Results.Ok(db.Enrolled(academicYear, term, @class, stream)
                    .Where(e => StudentRows.StatusMatches(StudentRows.TermStatus(e.Term, e.Master), status))
                    .Select(e => StudentRows.TermDto(e.Term, e.Master, ++n)).ToList());
            }
        });
    }

    public sealed class BulkStudents
    {
        public List<StudentBody>? Rows { get; set; }
    }
}
