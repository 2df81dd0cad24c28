// Stand-in for the school's HTTP API server (stubs/SchoolApi): its biometric attendance routes.
using SchoolApi.Data;
using static SchoolApi.Endpoints.StudentRows;

namespace SchoolApi.Endpoints;

/// <summary>
/// Stands in for the school API's biometric attendance routes (api/AttendanceAuto, read by
/// AttendanceAutoApiClient and BiometricSyncService). Devices come from section
/// "AttendanceDevices" of schoolapi.settings.json; processed scans become "P" register marks.
/// </summary>
public static class AttendanceAutoEndpoints
{
    public static void MapAttendanceAutoEndpoints(this WebApplication app)
    {
        var api = app.MapGroup("api/AttendanceAuto");

        api.MapGet("devices", (SchoolStore db) =>
        {
            lock (db.Sync)
                return Results.Ok(Ok(db.BiometricDevices()));
        });

        api.MapPost("student-map", (SchoolStore db, StudentBiometricMap body) =>
        {
            lock (db.Sync)
            {
                var student = db.FindStudent(body.StudentNumber);
                if (student == null)
                    return Results.BadRequest(Fail($"Student {body.StudentNumber} not found."));
                if (string.IsNullOrWhiteSpace(body.DeviceUserId) && string.IsNullOrWhiteSpace(body.RFIDUID))
                    return Results.BadRequest(Fail("A device user id or an RFID UID is required."));

                var map = db.BiometricMaps.FirstOrDefault(m => SchoolStore.Same(m.StudentNumber, student.StudentNumber));
                if (map == null)
                    db.BiometricMaps.Add(map = new StudentBiometricMap { StudentNumber = student.StudentNumber });
                map.DeviceUserId = string.IsNullOrWhiteSpace(body.DeviceUserId) ? null : body.DeviceUserId.Trim();
                map.RFIDUID = string.IsNullOrWhiteSpace(body.RFIDUID) ? null : body.RFIDUID.Trim();
                map.IsActive = body.IsActive;
                return Results.Ok(Ok(true, "Mapping saved."));
            }
        });

        api.MapGet("logs", (SchoolStore db, DateTime? fromDate, DateTime? toDate) =>
        {
            var from = (fromDate ?? DateTime.Today).Date;
            var to = (toDate ?? from).Date;
            lock (db.Sync)
            {
                var devices = db.BiometricDevices();
                var logs = db.BiometricLogs
                    .Where(l => l.ScanDateTime.Date >= from && l.ScanDateTime.Date <= to)
                    .OrderBy(l => l.ScanDateTime).ThenBy(l => l.LogId)
                    .Select(l =>
                    {
                        var student = MappedStudent(db, l);
                        return new
                        {
                            l.LogId,
                            l.DeviceId,
                            DeviceName = devices.FirstOrDefault(d => d.DeviceId == l.DeviceId)?.DeviceName ?? "",
                            l.MachineNo,
                            l.DeviceUserId,
                            l.RFIDUID,
                            StudentNumber = student?.StudentNumber,
                            StudentName = student == null ? null
                                : string.Join(" ", new[] { student.LastName, student.FirstName, student.OtherName }.Where(s => !string.IsNullOrWhiteSpace(s))),
                            l.ScanDateTime,
                            l.VerifyMode,
                            l.InOutMode,
                            l.WorkCode,
                            l.IsProcessed
                        };
                    })
                    .ToList();
                return Results.Ok(Ok(logs));
            }
        });

        api.MapPost("logs/bulk", (SchoolStore db, List<BiometricRawLog> body) =>
        {
            lock (db.Sync)
            {
                var stored = 0;
                foreach (var l in body ?? new())
                {
                    if (db.BiometricLogs.Any(x => x.DeviceId == l.DeviceId && SchoolStore.Same(x.DeviceUserId, l.DeviceUserId) && x.ScanDateTime == l.ScanDateTime))
                        continue;
                    l.LogId = db.NextBiometricLogId();
                    l.DeviceUserId = (l.DeviceUserId ?? "").Trim();
                    l.IsProcessed = false;
                    db.BiometricLogs.Add(l);
                    stored++;
                }
                return Results.Ok(Ok(stored, $"{stored} new log(s) stored."));
            }
        });

        api.MapPost("process", (SchoolStore db, ProcessBody body) =>
        {
            var from = (body.FromDate ?? DateTime.Today).Date;
            var to = (body.ToDate ?? from).Date;
            lock (db.Sync)
            {
                int processed = 0, unmatched = 0;
                foreach (var log in db.BiometricLogs.Where(l => !l.IsProcessed && l.ScanDateTime.Date >= from && l.ScanDateTime.Date <= to).OrderBy(l => l.ScanDateTime))
                {
                    var student = MappedStudent(db, log);
                    var session = db.SessionAt(log.ScanDateTime.TimeOfDay);
                    // Scans of unmapped users or outside every session stay unprocessed for a later run.
                    if (student == null || session == null) { unmatched++; continue; }
                    db.SetMark(student.StudentNumber, log.ScanDateTime.Date, session.SessionNo, "P");
                    log.IsProcessed = true;
                    processed++;
                }
                return Results.Ok(Ok(processed, $"{processed} log(s) processed, {unmatched} left unmatched."));
            }
        });
    }

    /// <summary>The student an active mapping ties to the scan's device user id or RFID UID.</summary>
    private static MasterStudent? MappedStudent(SchoolStore db, BiometricRawLog log)
    {
        var map = db.BiometricMaps.FirstOrDefault(m => m.IsActive &&
            ((!string.IsNullOrWhiteSpace(m.DeviceUserId) && SchoolStore.Same(m.DeviceUserId, log.DeviceUserId)) ||
             (!string.IsNullOrWhiteSpace(m.RFIDUID) && SchoolStore.Same(m.RFIDUID, log.RFIDUID))));
        return map == null ? null : db.FindStudent(map.StudentNumber);
    }

    public sealed class ProcessBody
    {
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
    }
}
