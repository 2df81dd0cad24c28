// Stand-in for the school's HTTP API server (stubs/SchoolApi): its attendance register and dashboard routes.
using System.Globalization;
using SchoolApi.Data;
using static SchoolApi.Endpoints.StudentRows;

namespace SchoolApi.Endpoints;

/// <summary>
/// Stands in for the school API's attendance register (api/Attendance, read by
/// StudentsAttendanceApiClient) and the attendance dashboard (api/AttendanceDashboard, read by
/// StudentsApiClient). Register sessions are numbered 1–4 (Morning, Afternoon, Evening, Night).
/// </summary>
public static class AttendanceEndpoints
{
    public static void MapAttendanceEndpoints(this WebApplication app)
    {
        var api = app.MapGroup("api/Attendance");

        api.MapGet("sessions", (SchoolStore db) =>
        {
            lock (db.Sync)
                return Results.Ok(Ok(db.AttendanceSessions.OrderBy(s => s.SessionNo).Select(Copy).ToList()));
        });

        api.MapPost("sessions", (SchoolStore db, SessionBody body) =>
        {
            lock (db.Sync)
            {
                var error = CheckSession(db, body, null);
                if (error != null) return Results.BadRequest(Fail(error));
                var no = Enumerable.Range(1, 4).FirstOrDefault(n => db.AttendanceSessions.All(s => s.SessionNo != n));
                if (no == 0) return Results.BadRequest(Fail("All four sessions (1–4) already exist."));
                var session = new AttendanceSession { SessionNo = no };
                Apply(session, body);
                db.AttendanceSessions.Add(session);
                return Results.Ok(Ok(Copy(session), "Session created."));
            }
        });

        api.MapPut("sessions/{sessionNo:int}", (SchoolStore db, int sessionNo, SessionBody body) =>
        {
            lock (db.Sync)
            {
                var session = db.AttendanceSessions.FirstOrDefault(s => s.SessionNo == sessionNo);
                if (session == null) return Results.NotFound(Fail($"Session {sessionNo} not found."));
                var error = CheckSession(db, body, sessionNo);
                if (error != null) return Results.BadRequest(Fail(error));
                Apply(session, body);
                return Results.Ok(Ok(Copy(session), "Session updated."));
            }
        });

        api.MapDelete("sessions/{sessionNo:int}", (SchoolStore db, int sessionNo) =>
        {
            lock (db.Sync)
            {
                var removed = db.AttendanceSessions.RemoveAll(s => s.SessionNo == sessionNo);
                return removed == 0
                    ? Results.NotFound(Fail($"Session {sessionNo} not found."))
                    : Results.Ok(Ok(true, "Session deleted."));
            }
        });

        api.MapGet("server-session", (SchoolStore db) =>
        {
            var now = DateTime.Now;
            lock (db.Sync)
            {
                var current = db.SessionAt(now.TimeOfDay);
                return Results.Ok(Ok(new
                {
                    serverDate = now.ToString("yyyy-MM-dd"),
                    serverTime = now.ToString("HH:mm:ss"),
                    currentSessionNo = current?.SessionNo,
                    currentSessionName = current?.SessionName
                }));
            }
        });

        api.MapGet("register", (SchoolStore db, string? academicYear, string? term, string? className, string? stream,
            string? section, string? category, DateTime? date) =>
        {
            var day = (date ?? DateTime.Today).Date;
            lock (db.Sync)
            {
                var records = new List<object>();
                foreach (var (row, master) in db.Enrolled(academicYear, term, className, stream))
                {
                    var rowSection = row.Section ?? master?.DefaultSection ?? master?.Section;
                    var rowCategory = row.Category ?? master?.Category;
                    if (!string.IsNullOrWhiteSpace(section) && !SchoolStore.Same(section, "ALL") && !SchoolStore.Same(rowSection, section)) continue;
                    if (!string.IsNullOrWhiteSpace(category) && !SchoolStore.Same(rowCategory, category)) continue;

                    var marks = db.AttendanceMarks
                        .Where(m => SchoolStore.Same(m.StudentNumber, row.StudentNumber) && m.AttendanceDate == day)
                        .OrderBy(m => m.SessionNo).ToList();
                    // Students who have left are listed only on days they were marked.
                    if (!SchoolStore.IsActive(row.Status) && marks.Count == 0) continue;

                    object Record(int sessionNo, string status) => new
                    {
                        studentNumber = row.StudentNumber,
                        firstName = master?.FirstName ?? "",
                        lastName = master?.LastName ?? "",
                        otherName = master?.OtherName ?? "",
                        stream = row.Stream ?? "",
                        category = rowCategory ?? "",
                        section = rowSection ?? "",
                        status,
                        sessionNo,
                        attendanceDate = day
                    };

                    if (marks.Count == 0) records.Add(Record(0, ""));
                    else records.AddRange(marks.Select(m => Record(m.SessionNo, m.Status)));
                }
                return Results.Ok(Ok(records, $"{records.Count} record(s)."));
            }
        });

        api.MapPost("bulk-session", (SchoolStore db, BulkSessionBody body) =>
        {
            if (body.SessionNo < 1 || body.SessionNo > 4)
                return Results.BadRequest(Fail("Session number must be 1 to 4."));
            lock (db.Sync)
            {
                int saved = 0, cleared = 0;
                var skipped = new List<string>();
                foreach (var r in body.Records ?? new())
                {
                    if (string.IsNullOrWhiteSpace(r.StudentNumber)) continue;
                    var code = SchoolStore.AttendanceCode(r.Status);
                    if (code == "" && !string.IsNullOrWhiteSpace(r.Status)) { skipped.Add(r.StudentNumber); continue; }
                    db.SetMark(r.StudentNumber, body.AttendanceDate, body.SessionNo, code);
                    if (code == "") cleared++; else saved++;
                }
                var message = $"{saved} saved, {cleared} cleared" + (skipped.Count > 0 ? $", unknown status for {string.Join(", ", skipped)}" : "") + ".";
                return Results.Ok(Ok(saved, message));
            }
        });

        api.MapGet("monthly-report", (SchoolStore db, string? academicYear, string? term, string? className, string? stream, string? month) =>
        {
            if (!DateTime.TryParseExact(month, new[] { "yyyy-MM", "yyyy-MM-dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var first))
                first = DateTime.Today;
            first = new DateTime(first.Year, first.Month, 1);
            var next = first.AddMonths(1);
            lock (db.Sync)
            {
                var items = new List<object>();
                foreach (var (row, master) in db.Enrolled(academicYear, term, className, stream))
                {
                    foreach (var m in db.AttendanceMarks
                                 .Where(m => SchoolStore.Same(m.StudentNumber, row.StudentNumber) && m.AttendanceDate >= first && m.AttendanceDate < next)
                                 .OrderBy(m => m.AttendanceDate).ThenBy(m => m.SessionNo))
                    {
                        items.Add(new
                        {
                            studentNumber = row.StudentNumber,
                            fullName = FullName(master),
                            firstName = master?.FirstName ?? "",
                            lastName = master?.LastName ?? "",
                            otherName = master?.OtherName ?? "",
                            attendanceDate = m.AttendanceDate,
                            sessionNo = m.SessionNo,
                            attendanceStatus = m.Status
                        });
                    }
                }
                return Results.Ok(Ok(items));
            }
        });

        app.MapGet("api/AttendanceDashboard", (SchoolStore db, string? academicYear, string? term, DateTime? startDate, DateTime? endDate) =>
        {
            var day = (startDate ?? endDate ?? DateTime.Today).Date;
            lock (db.Sync)
            {
                var enrolled = db.Enrolled(academicYear, term, activeOnly: true).Select(e => e.Term.StudentNumber).ToList();
                var (present, absent) = DayCounts(db, enrolled, day);
                var (presentBefore, absentBefore) = DayCounts(db, enrolled, day.AddDays(-1));
                double Percent(int n) => enrolled.Count == 0 ? 0 : Math.Round(n * 100.0 / enrolled.Count, 1);
                var joinedToday = db.Enrolled(academicYear, term, activeOnly: true).Count(e => e.Term.EntryDate?.Date == day);
                return Results.Ok(new
                {
                    summary = new
                    {
                        totalStudents = enrolled.Count,
                        totalStudentsChange = joinedToday,
                        presentTodayPercentage = Percent(present),
                        presentTodayChange = Math.Round(Percent(present) - Percent(presentBefore), 1),
                        absentToday = absent,
                        absentTodayChange = absent - absentBefore,
                        lateArrivals = 0,
                        lateArrivalsChange = 0,
                        activeParents = 0,
                        activeParentsChange = 0,
                        smsSentToday = 0,
                        smsSentTodayChange = 0
                    }
                });
            }
        });
    }

    /// <summary>Students present (any session P) and absent (marked A, never P) on a day.</summary>
    private static (int Present, int Absent) DayCounts(SchoolStore db, List<string> students, DateTime day)
    {
        var set = new HashSet<string>(students, StringComparer.OrdinalIgnoreCase);
        var marks = db.AttendanceMarks.Where(m => m.AttendanceDate == day && set.Contains(m.StudentNumber)).ToList();
        var present = marks.Where(m => m.Status == "P").Select(m => m.StudentNumber.ToUpperInvariant()).ToHashSet();
        var absent = marks.Where(m => m.Status == "A").Select(m => m.StudentNumber.ToUpperInvariant()).Where(s => !present.Contains(s)).ToHashSet();
        return (present.Count, absent.Count);
    }

    private static string FullName(MasterStudent? m) =>
        string.Join(" ", new[] { m?.LastName, m?.FirstName, m?.OtherName }.Where(s => !string.IsNullOrWhiteSpace(s)));

    private static string? CheckSession(SchoolStore db, SessionBody body, int? sessionNo)
    {
        if (string.IsNullOrWhiteSpace(body.SessionName)) return "Session name is required.";
        if (body.StartTime >= body.EndTime) return "Start time must be before end time.";
        var others = db.AttendanceSessions.Where(s => s.SessionNo != sessionNo).ToList();
        if (others.Any(s => SchoolStore.Same(s.SessionName, body.SessionName))) return $"A session named {body.SessionName.Trim()} already exists.";
        var overlap = others.FirstOrDefault(s => body.StartTime <= s.EndTime && s.StartTime <= body.EndTime);
        return overlap == null ? null : $"The times overlap session {overlap.SessionNo} ({overlap.SessionName}).";
    }

    private static void Apply(AttendanceSession s, SessionBody body)
    {
        s.SessionName = body.SessionName.Trim();
        s.StartTime = body.StartTime;
        s.EndTime = body.EndTime;
        s.IsActive = body.IsActive;
    }

    private static AttendanceSession Copy(AttendanceSession s) => new()
    {
        SessionNo = s.SessionNo, SessionName = s.SessionName, StartTime = s.StartTime, EndTime = s.EndTime, IsActive = s.IsActive
    };

    public sealed class SessionBody
    {
        public string SessionName { get; set; } = "";
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
        public bool IsActive { get; set; }
    }

    public sealed class BulkSessionBody
    {
        public string? AcademicYear { get; set; }
        public string? Term { get; set; }
        public string? ClassName { get; set; }
        public string? Stream { get; set; }
        public DateTime AttendanceDate { get; set; }
        public int SessionNo { get; set; }
        public List<RecordBody>? Records { get; set; }
    }

    public sealed class RecordBody
    {
        public string StudentNumber { get; set; } = "";
        public string? Status { get; set; }
    }
}
