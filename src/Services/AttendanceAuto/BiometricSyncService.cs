/*
 * Pulls attendance logs from a biometric device over the network and posts them in one batch to
 * the server's bulk log endpoint, returning how many rows were sent. SyncDeviceLogsAsync connects
 * using the device's IP address and port and reads logs for its machine number. It then converts
 * the logs to create DTOs. Once a connection is open, the finally block disconnects whether the
 * upload succeeds or throws.
 */
using BioMetrixCore;
using ObvoTix.DTOs.Attendance;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace ObvoTix.Services.AttendanceAuto
{
    public class BiometricSyncService
    {
        private readonly HttpClient _http;

        public BiometricSyncService(HttpClient http)
        {
            _http = http;
        }

        public async Task<int> SyncDeviceLogsAsync(BiometricDeviceDTO device)
        {
            var deviceManipulator = new BioMetrixCore.DeviceManipulator();
            // OnDeviceEvent is handed to the client as its message callback.
            var zkClient = new BioMetrixCore.ZkemClient(OnDeviceEvent);

            // A failed connect throws before the try block, so no Disconnect is attempted for a
            // connection that never opened.
            if (!zkClient.Connect_Net(device.IPAddress, device.Port))
                throw new Exception($"Failed to connect to device: {device.DeviceName}");

            try
            {
                var logs = deviceManipulator.GetLogData(zkClient, device.MachineNo);

                var rows = logs.Select(log =>
                {
                    // A record whose text fails to parse leaves scanDateTime at default, and the
                    // Where below drops that row instead of posting it.
                    DateTime.TryParse(log.DateTimeRecord, out var scanDateTime);
                    return new BiometricRawLogCreateDTO
                    {
                        DeviceId = device.DeviceId,
                        MachineNo = log.MachineNumber,
                        DeviceUserId = log.IndRegID.ToString(),
                        RFIDUID = null,
                        ScanDateTime = scanDateTime,
                        VerifyMode = log.VerifyMode,
                        InOutMode = log.InOutMode,
                        WorkCode = log.WorkCode
                    };
                })
                .Where(x => x.ScanDateTime != default)
                .ToList();

                // When no record parsed, the method returns 0 without calling the server.
                if (rows.Count == 0)
                    return 0;

                //To set up the HTTPClient to send the Raw Log Data from device to Server SQL Database
                var response = await _http.PostAsJsonAsync("api/AttendanceAuto/logs/bulk", rows);
                // A non-success status throws here, and the finally block still disconnects the
                // device.
                response.EnsureSuccessStatusCode();
                return rows.Count;
            }
            finally {                
                zkClient.Disconnect();
            }

        }

        /// <summary>
        /// Receives messages from ZkemClient and ignores them.
        /// </summary>
        private void OnDeviceEvent(object sender, string message)
        {
            //OPTIONAL device event handler
        }
    }
}
