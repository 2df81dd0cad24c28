// Stand-in for the biometric device SDK: one punch record as the device's attendance log
// returns it. Only the fields BiometricSyncService reads.
namespace BioMetrixCore
{
    public class MachineInfo
    {
        /// <summary>Machine number of the device the punch was read from.</summary>
        public int MachineNumber { get; set; }

        /// <summary>The user's enrolment number on the device.</summary>
        public int IndRegID { get; set; }

        /// <summary>Punch time as text, "yyyy-MM-dd HH:mm:ss" (DateTime.TryParse reads it back).</summary>
        public string DateTimeRecord { get; set; } = string.Empty;

        /// <summary>How the user was verified (finger, card, password…), as the device codes it.</summary>
        public int VerifyMode { get; set; }

        /// <summary>Check-in / check-out state, as the device codes it.</summary>
        public int InOutMode { get; set; }

        /// <summary>Work code typed at the device, 0 when none.</summary>
        public int WorkCode { get; set; }
    }
}
