using System;

namespace ObvoTix.DTOs.Attendance
{
    /// <summary>
    /// A registered biometric device; IPAddress and Port are where it is reached.
    /// </summary>
    public class BiometricDeviceDTO
    {
        public int DeviceId { get; set; }
        public string DeviceName { get; set; } = "";
        public string IPAddress { get; set; } = "";
        public int Port { get; set; }
        public int MachineNo { get; set; }
    }

    /// <summary>
    /// One scan read from a device, sent to the server in bulk.
    /// </summary>
    public class BiometricRawLogCreateDTO
    {
        public int DeviceId { get; set; }
        public int MachineNo { get; set; }
        public string DeviceUserId { get; set; } = "";
        public string? RFIDUID { get; set; }
        public DateTime ScanDateTime { get; set; }
        public int VerifyMode { get; set; }
        public int InOutMode { get; set; }
        public int WorkCode { get; set; }
    }

    /// <summary>
    /// A stored scan as the server lists it: the same fields as the scan that was sent.
    /// </summary>
    public class BiometricRawLogDTO : BiometricRawLogCreateDTO
    {
    }

    /// <summary>
    /// Maps a student to a device user number and/or an RFID card.
    /// </summary>
    public class StudentBiometricMapRequestDTO
    {
        public string StudentNumber { get; set; } = "";
        public string? DeviceUserId { get; set; }
        public string? RFIDUID { get; set; }
        public bool IsActive { get; set; }
    }
}
