// Stand-in for the school API server's attendance tables; part of the in-memory store of stubs/SchoolApi.
namespace SchoolApi.Data;

/// <summary>Attendance tables: register sessions, register marks and the biometric device data.</summary>
public sealed partial class SchoolStore
{
    public List<AttendanceSession> AttendanceSessions { get; } = new();
    public List<AttendanceMark> AttendanceMarks { get; } = new();
    public List<StudentBiometricMap> BiometricMaps { get; } = new();
    public List<BiometricRawLog> BiometricLogs { get; } = new();

    private long _nextBiometricLogId = 1;

    public long NextBiometricLogId() => _nextBiometricLogId++;

    /// <summary>The devices the server knows, from section "AttendanceDevices" of schoolapi.settings.json.</summary>
    public List<BiometricDevice> BiometricDevices() =>
        Configuration.GetSection("AttendanceDevices").Get<List<BiometricDevice>>() ?? new();

    /// <summary>P, A, H or W for a code or its full word; "" for anything else.</summary>
    public static string AttendanceCode(string? status) => (status ?? "").Trim().ToUpperInvariant() switch
    {
        "P" or "PRESENT" => "P",
        "A" or "ABSENT" => "A",
        "H" or "HOLIDAY" => "H",
        "W" or "WEEKEND" => "W",
        _ => ""
    };

    /// <summary>Inserts or replaces the mark of a student for a date and session; a blank code clears it.</summary>
    public void SetMark(string studentNumber, DateTime date, int sessionNo, string code)
    {
        AttendanceMarks.RemoveAll(m => Same(m.StudentNumber, studentNumber) && m.AttendanceDate == date.Date && m.SessionNo == sessionNo);
        if (code != "")
            AttendanceMarks.Add(new AttendanceMark { StudentNumber = studentNumber.Trim(), AttendanceDate = date.Date, SessionNo = sessionNo, Status = code, ModifiedDate = DateTime.Now });
    }

    /// <summary>The active session whose start ≤ time ≤ end.</summary>
    public AttendanceSession? SessionAt(TimeSpan time) =>
        AttendanceSessions.Where(s => s.IsActive && s.StartTime <= time && time <= s.EndTime).OrderBy(s => s.SessionNo).FirstOrDefault();
}

public sealed class AttendanceSession
{
    public int SessionNo { get; set; }
    public string SessionName { get; set; } = "";
    public TimeSpan StartTime { get; set; }
    public TimeSpan EndTime { get; set; }
    public bool IsActive { get; set; }
}

/// <summary>One register mark: a student, a date and a session (1 Morning … 4 Night).</summary>
public sealed class AttendanceMark
{
    public string StudentNumber { get; set; } = "";
    public DateTime AttendanceDate { get; set; }
    public int SessionNo { get; set; }
    public string Status { get; set; } = "";
    public DateTime ModifiedDate { get; set; }
}

public sealed class BiometricDevice
{
    public int DeviceId { get; set; }
    public string DeviceName { get; set; } = "";
    public string IPAddress { get; set; } = "";
    public int Port { get; set; }
    public int MachineNo { get; set; }
    public string? Location { get; set; }
    public string? SerialNumber { get; set; }
    public bool IsActive { get; set; } = true;
}

public sealed class StudentBiometricMap
{
    public string StudentNumber { get; set; } = "";
    public string? DeviceUserId { get; set; }
    public string? RFIDUID { get; set; }
    public bool IsActive { get; set; }
}

public sealed class BiometricRawLog
{
    public long LogId { get; set; }
    public int DeviceId { get; set; }
    public int MachineNo { get; set; }
    public string DeviceUserId { get; set; } = "";
    public string? RFIDUID { get; set; }
    public DateTime ScanDateTime { get; set; }
    public int VerifyMode { get; set; }
    public int InOutMode { get; set; }
    public int WorkCode { get; set; }
    public bool IsProcessed { get; set; }
}
