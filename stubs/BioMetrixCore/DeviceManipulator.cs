// Stand-in for the biometric device SDK: reads the attendance log of a connected device.
// The log is the CSV file the ZkemClient connected to (see ZkemClient.cs for its format).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace BioMetrixCore
{
    public class DeviceManipulator
    {
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Returns every punch in the device's log, in file order. Throws when the client is not
        /// connected or a line is malformed (non-numeric enrolment number or mode, bad date).
        /// </summary>
        public ICollection<MachineInfo> GetLogData(ZkemClient objZkeeper, int machineNumber)
        {
            if (objZkeeper == null)
                throw new ArgumentNullException(nameof(objZkeeper));
            if (!objZkeeper.IsConnected || objZkeeper.LogFilePath == null)
                throw new InvalidOperationException("The device is not connected.");

            var records = new List<MachineInfo>();
            var lineNumber = 0;
            foreach (var rawLine in File.ReadAllLines(objZkeeper.LogFilePath))
            {
                lineNumber++;
                var line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;

                var parts = line.Split(',');
                if (parts.Length < 2)
                    throw new FormatException($"Device log line {lineNumber}: expected enrollNumber,dateTime[,verifyMode,inOutMode,workCode].");

                var when = DateTime.ParseExact(parts[1].Trim(), DateFormat, CultureInfo.InvariantCulture);
                records.Add(new MachineInfo
                {
                    MachineNumber = machineNumber,
                    IndRegID = ParseInt(parts, 0, lineNumber),
                    DateTimeRecord = when.ToString(DateFormat, CultureInfo.InvariantCulture),
                    VerifyMode = ParseInt(parts, 2, lineNumber),
                    InOutMode = ParseInt(parts, 3, lineNumber),
                    WorkCode = ParseInt(parts, 4, lineNumber)
                });
            }

            return records;
        }

        private static int ParseInt(string[] parts, int index, int lineNumber)
        {
            // Only the enrolment number (column 1) and the date are required.
            if (index > 0 && (index >= parts.Length || parts[index].Trim().Length == 0))
                return 0;
            if (!int.TryParse(parts[index].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
                throw new FormatException($"Device log line {lineNumber}, column {index + 1}: '{parts[index].Trim()}' is not a number.");
            return value;
        }
    }
}
