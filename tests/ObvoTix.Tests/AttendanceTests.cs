/*
 * Drives the attendance client against the shared API server. Helpers enrol students with unique
 * numbers into one fixed year, term and class, save bulk session marks for the EAST stream, and
 * read them back through the register or the monthly report. Session tests create sessions and
 * delete them in finally blocks, so no test leaves an extra session for later ones. Device tests
 * write punch lines to a temp file and point an environment variable at it for the sync call. They
 * then check the uploaded logs, or the marks that processing derives from a student-to-device-user
 * map.
 */
using ObvoTix.DTOs;
using ObvoTix.DTOs.Attendance;
using ObvoTix.Models.Attendance;
using ObvoTix.Services;
using ObvoTix.Services.Attendance;
using ObvoTix.Services.AttendanceAuto;
using Xunit;

namespace ObvoTix.Tests;

/// <summary>
/// The attendance jobs through StudentsAttendanceApiClient, the weekly row model, and the
/// biometric device page's clients (AttendanceAutoApiClient, BiometricSyncService) over the
/// local base address the device page uses. AttendanceViewModel itself starts WPF timers in its
/// constructor, so its paths are followed through the client calls it makes.
/// </summary>
[Collection(ApiCollection.Name)]
public class AttendanceTests
{
    /// <summary>
    /// Every helper shares this year, term and class, so the tests tell their students apart only
    /// by student number and stream.
    /// </summary>
    private const string Year = "2031", Term = "TERM ONE", Class = "SENIOR THREE";
    private readonly StudentsAttendanceApiClient _api = ApiClientFactory.CreateAttendanceClient();

    /// <summary>
    /// The injected fixture is not stored; the class only needs the collection's shared server to
    /// be running.
    /// </summary>
    public AttendanceTests(ApiServerFixture server) { }

    private static async Task<string> EnrollAsync(string stream)
    {
        // The prefix plus eight upper-cased hex digits of a new GUID gives a number no other run
        // reuses in practice, so the tests never clean up students.
        var sn = "ATT" + Guid.NewGuid().ToString("N")[..8].ToUpperInvariant();
        var students = StudentsApiClient.CreateLocal();
        // The last name is set to the student number, which lets
        // RegisterListsUnmarkedStudentsOfTheChosenStream confirm that the register carries master
        // data.
        await students.UpsertMasterStudentAsync(new StudentUpsertDto { StudentNumber = sn, FirstName = "Ann", LastName = sn });
        // The stream is given only on this term row, and RegisterAsync filters by stream, so this
        // row is what makes the student show up under EAST or WEST.
        await students.UpsertStudentTermAsync(new UpsertStudentTermRequestDTO { StudentNumber = sn, AcademicYear = Year, Term = Term, Class = Class, Stream = stream });
        return sn;
    }

    /// <summary>
    /// Only the stream and the date vary; the date picks which day's marks come back.
    /// </summary>
    private Task<ApiResponse<List<AttendanceRegisterRecordDTO>>> RegisterAsync(string stream, DateTime date) =>
        _api.LoadRegisterAsync(Year, Term, Class, stream, "ALL", "", date);

    private Task SaveAsync(DateTime date, int sessionNo, params (string Sn, string Status)[] marks)
    {
        // Every save targets the EAST stream whatever students are passed, so the tests that save
        // marks enrol their students under EAST.
        var payload = new BulkSessionSaveDTO { AcademicYear = Year, Term = Term, ClassName = Class, Stream = "EAST", AttendanceDate = date, SessionNo = sessionNo };
        foreach (var (sn, status) in marks)
            payload.Records.Add(new StudentSessionAttendanceDTO { StudentNumber = sn, Status = status });
        return _api.SaveBulkSessionAsync(payload);
    }

    private async Task<AttendanceSessionClientDTO> CreateSessionAsync(string name, TimeSpan start, TimeSpan end)
    {
        await _api.CreateSessionAsync(new AttendanceSessionCreateClientDTO { SessionName = name, StartTime = start, EndTime = end, IsActive = true });
        // The create result is not used, so the session is found again by name; Single fails the
        // test if no session or more than one has this name.
        return (await _api.GetSessionsAsync()).Single(s => s.SessionName == name);
    }

    [Fact]
    public async Task SessionsAreCreatedEditedDeletedAndTheCurrentOneFollowsTheClock()
    {
        // The GUID suffix keeps the name unique for the Single lookup in CreateSessionAsync.
        var name = "All day " + Guid.NewGuid().ToString("N")[..6];
        // A window from midnight to 23:59:59 covers the whole day, so whenever the test runs, this
        // session should be the server's current one.
        var session = await CreateSessionAsync(name, TimeSpan.Zero, new TimeSpan(23, 59, 59));
        try
        {
            // The test expects the server to number sessions from 1 to 4.
            Assert.InRange(session.SessionNo, 1, 4);
            Assert.Equal(session.SessionNo, (await _api.GetServerSessionAsync()).CurrentSessionNo);

            // Setting IsActive to false is what the null check below relies on, because the new
            // 07:00 to 11:59:59 window alone would still match a morning run.
            await _api.UpdateSessionAsync(session.SessionNo, new AttendanceSessionCreateClientDTO { SessionName = name, StartTime = new TimeSpan(7, 0, 0), EndTime = new TimeSpan(11, 59, 59), IsActive = false });
            var edited = (await _api.GetSessionsAsync()).Single(s => s.SessionNo == session.SessionNo);
            Assert.Equal(new TimeSpan(7, 0, 0), edited.StartTime);
            Assert.Null((await _api.GetServerSessionAsync()).CurrentSessionNo);
        }
        finally
        {
            // Deleting in finally means a failed assertion cannot leave an all-day session behind,
            // where it could become the current session for later tests.
            await _api.DeleteSessionAsync(session.SessionNo);
        }
        // This check runs after the finally block, so it confirms that the deletion took effect.
        Assert.DoesNotContain(await _api.GetSessionsAsync(), s => s.SessionName == name);
    }

    [Fact]
    public async Task RegisterListsUnmarkedStudentsOfTheChosenStream()
    {
        var east = await EnrollAsync("EAST");
        var west = await EnrollAsync("WEST");

        // No marks are ever saved for this date for the fresh student, so the register shows the
        // unmarked state.
        var data = (await RegisterAsync("EAST", new DateTime(2031, 2, 3))).Data;

        var record = Assert.Single(data, r => r.StudentNumber == east);
        // An unmarked student comes back as a single row with an empty status and session 0.
        Assert.Equal(("", 0, east), (record.Status, record.SessionNo, record.LastName));
        Assert.DoesNotContain(data, r => r.StudentNumber == west);
    }

    [Fact]
    public async Task SavedSessionMarksComeBackOnTheNextLoad()
    {
        var a = await EnrollAsync("EAST");
        var b = await EnrollAsync("EAST");
        var day = new DateTime(2031, 2, 4);

        // Session 2 gets P for a and A for b.
        await SaveAsync(day, 2, (a, "P"), (b, "A"));
        // In session 3, "Holiday" is expected to be stored as H, and b's empty status is expected
        // to leave no row, so b keeps only its session 2 mark.
        await SaveAsync(day, 3, (a, "Holiday"), (b, ""));

        var data = (await RegisterAsync("EAST", day)).Data;
        // The marks for a come back ordered by session: 2 before 3.
        Assert.Equal(new[] { (2, "P"), (3, "H") }, data.Where(r => r.StudentNumber == a).Select(r => (r.SessionNo, r.Status)));
        Assert.Equal(new[] { (2, "A") }, data.Where(r => r.StudentNumber == b).Select(r => (r.SessionNo, r.Status)));
    }

    [Fact]
    public async Task WeeklyRowKeepsEachDayAndSessionAndSavesDayByDay()
    {
        var sn = await EnrollAsync("EAST");
        var monday = new DateTime(2031, 2, 10);
        // The row keeps values per session, so with session 2 selected, the Mon and Wed writes
        // below land in session 2.
        var row = new WeeklyAttendanceRow { StudentNumber = sn, WeekStartDate = monday, SelectedSessionNo = 2 };
        row.Mon = "present";
        row.Wed = "h";
        row.SelectedSessionNo = 1;
        // Switching to session 1 shows that session's empty Monday, which proves the earlier
        // writes went to session 2 only.
        Assert.Equal("", row.Mon);
        row.SelectedSessionNo = 2;

        for (var d = 0; d < 7; d++)
            await SaveAsync(monday.AddDays(d), row.SelectedSessionNo, (sn, row[monday.AddDays(d), 2]));

        string StatusOn(List<AttendanceRegisterRecordDTO> data) => data.Single(r => r.StudentNumber == sn).Status;
        // The test expects "present" on Monday to come back as P, nothing on Tuesday, and "h" on
        // Wednesday as H.
        Assert.Equal("P", StatusOn((await RegisterAsync("EAST", monday)).Data));
        Assert.Equal("", StatusOn((await RegisterAsync("EAST", monday.AddDays(1))).Data));
        Assert.Equal("H", StatusOn((await RegisterAsync("EAST", monday.AddDays(2))).Data));
    }

    [Fact]
    public async Task MonthlyReportGivesSingleLetterStatusesPerDay()
    {
        var sn = await EnrollAsync("EAST");
        await SaveAsync(new DateTime(2031, 3, 3), 1, (sn, "Present"));
        await SaveAsync(new DateTime(2031, 3, 4), 1, (sn, "absent"));
        // The April mark falls outside the requested month, so it must be absent from the report.
        await SaveAsync(new DateTime(2031, 4, 1), 1, (sn, "P"));

        // Any date inside March, here the 20th, selects the whole month; "Present" and "absent"
        // are expected back as P and A.
        var items = await _api.GetMonthlyAttendanceReportAsync(Year, Term, Class, "EAST", new DateTime(2031, 3, 20));

        Assert.Equal(new[] { (new DateTime(2031, 3, 3), "P"), (new DateTime(2031, 3, 4), "A") },
            items.Where(i => i.StudentNumber == sn).Select(i => (i.AttendanceDate!.Value, i.AttendanceStatus)));
    }

    // The device page joins both services to the configured local address.
    private static readonly HttpClient DeviceHttp = ApiClientFactory.GetClient(ApiClientFactory.ApiEndpoint.Local);

    /// <summary>Syncs the first device of the server's settings with a device log holding these punches.</summary>
    private static async Task<int> SyncAsync(params string[] punches)
    {
        // The temp file is deleted in finally, after the sync.
        var log = Path.GetTempFileName();
        await File.WriteAllLinesAsync(log, punches);
        // Environment variables are process-wide, so the variable is cleared in finally; otherwise
        // a later sync could read a deleted log.
        Environment.SetEnvironmentVariable("BIOMETRIX_DEVICE_LOG", log);
        try
        {
            // First() takes whichever device the server lists first, and throws if the server
            // lists none.
            var device = (await new AttendanceAutoApiClient(DeviceHttp).GetDevicesAsync()).First();
            // The returned count is what DeviceSyncUploadsThePunchLogOnce compares against the
            // number of punch lines.
            return await new BiometricSyncService(DeviceHttp).SyncDeviceLogsAsync(device);
        }
        finally
        {
            Environment.SetEnvironmentVariable("BIOMETRIX_DEVICE_LOG", null);
            File.Delete(log);
        }
    }

    [Fact]
    public async Task DeviceSyncUploadsThePunchLogOnce()
    {
        // A random six-digit device user id keeps this test's punches apart from other runs' logs
        // for the same day.
        var user = Random.Shared.Next(100000, 999999).ToString();
        // Each punch line is the user id, a timestamp and three more comma-separated fields.
        string[] punches = { $"{user},2031-02-17 07:31:05,1,0,0", $"{user},2031-02-17 16:02:40,1,1,0" };

        Assert.Equal(2, await SyncAsync(punches));
        // Both syncs report 2, yet the query below must find each punch only once, so re-uploading
        // the same lines adds no duplicates.
        Assert.Equal(2, await SyncAsync(punches));

        var logs = (await new AttendanceAutoApiClient(DeviceHttp).GetLogsAsync(new DateTime(2031, 2, 17), new DateTime(2031, 2, 17)))
            .Where(l => l.DeviceUserId == user).ToList();
        Assert.Equal(new[] { new DateTime(2031, 2, 17, 7, 31, 5), new DateTime(2031, 2, 17, 16, 2, 40) }, logs.Select(l => l.ScanDateTime));
        // Both punches are expected to be recorded against device 1 and machine 1.
        Assert.All(logs, l => Assert.Equal((1, 1), (l.DeviceId, l.MachineNo)));
    }

    [Fact]
    public async Task ProcessingTurnsAMappedStudentsPunchIntoAPresentMark()
    {
        var sn = await EnrollAsync("EAST");
        var user = Random.Shared.Next(100000, 999999).ToString();
        var day = new DateTime(2031, 2, 18);
        var devices = new AttendanceAutoApiClient(DeviceHttp);
        // The fixed name relies on no other session called Morning existing, because
        // CreateSessionAsync looks it up with Single.
        var morning = await CreateSessionAsync("Morning", new TimeSpan(7, 0, 0), new TimeSpan(11, 59, 59));
        try
        {
            await devices.SaveStudentMapAsync(new StudentBiometricMapRequestDTO { StudentNumber = sn, DeviceUserId = user, IsActive = true });
            // 07:44 falls inside the Morning window and 13:10 falls outside it.
            await SyncAsync($"{user},2031-02-18 07:44:00", $"{user},2031-02-18 13:10:00");

            // Processing covers the single day of the punches and turns the mapped user's punch
            // into a register mark.
            await devices.ProcessAsync(day, day);

            // Single also proves that the 13:10 punch produced no second mark.
            var record = Assert.Single((await RegisterAsync("EAST", day)).Data, r => r.StudentNumber == sn);
            Assert.Equal((morning.SessionNo, "P"), (record.SessionNo, record.Status));
        }
        finally
        {
            // The session is deleted in finally, so a failure cannot leave it to catch punches in
            // later tests.
            await _api.DeleteSessionAsync(morning.SessionNo);
        }
    }
}
