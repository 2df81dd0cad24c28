// Stand-in for the biometric device SDK: the connection to one attendance device.
// There is no device here. "Connecting" means finding the device's punch log, a CSV file named
// by the environment variable BIOMETRIX_DEVICE_LOG. Connect_Net fails (returns false) when the
// variable is unset or the file does not exist. The address and port are only remembered.
// File format (one punch a line, comma separated, blank lines and lines starting with '#' skipped):
//   enrollNumber,yyyy-MM-dd HH:mm:ss,verifyMode,inOutMode,workCode
//   e.g. 1001,2025-03-14 07:42:10,1,0,0
// verifyMode, inOutMode and workCode may be left off; they are then 0.
using System;
using System.IO;

namespace BioMetrixCore
{
    public class ZkemClient
    {
        private const string DeviceLogVariable = "BIOMETRIX_DEVICE_LOG";

        private readonly Action<object, string> _raiseDeviceEvent;

        public ZkemClient(Action<object, string> raiseDeviceEvent)
        {
            _raiseDeviceEvent = raiseDeviceEvent;
        }

        /// <summary>True between a successful Connect_Net and Disconnect.</summary>
        public bool IsConnected { get; private set; }

        /// <summary>Path of the punch log of the connected device, null when not connected.</summary>
        public string? LogFilePath { get; private set; }

        private string? IPAddress { get; set; }

        private int Port { get; set; }

        public bool Connect_Net(string IPAdd, int Port)
        {
            var path = Environment.GetEnvironmentVariable(DeviceLogVariable);
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                IsConnected = false;
                LogFilePath = null;
                _raiseDeviceEvent?.Invoke(this, $"Connection to {IPAdd}:{Port} failed: no device log ({DeviceLogVariable}).");
                return false;
            }

            IPAddress = IPAdd;
            this.Port = Port;
            LogFilePath = path;
            IsConnected = true;
            _raiseDeviceEvent?.Invoke(this, $"Connected to {IPAdd}:{Port}.");
            return true;
        }

        /// <summary>Closes the connection; safe to call any number of times.</summary>
        public void Disconnect()
        {
            if (!IsConnected)
                return;

            IsConnected = false;
            LogFilePath = null;
            _raiseDeviceEvent?.Invoke(this, "Disconnected.");
        }
    }
}
