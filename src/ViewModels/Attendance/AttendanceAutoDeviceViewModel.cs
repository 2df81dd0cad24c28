/*
 * Drives a biometric attendance screen through five commands: load devices, save a student's
 * device or card mapping, load raw logs for a date range, have the server process that range, and
 * pull logs from the selected device through the sync service. Each command runs one async method.
 * That method raises IsBusy, writes progress to StatusMessage, turns any exception into that
 * message and clears IsBusy in a finally block. Processing and syncing both reload the log list
 * afterwards through LoadLogsAsync. AsyncRelayCommand wraps each method so that a command cannot
 * start again while its earlier run is still awaiting.
 */
using ObvoTix.DTOs.Attendance;
using ObvoTix.Services.Attendance;
using ObvoTix.Services.AttendanceAuto;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace ObvoTix.ViewModels.Attendance;

public class AttendanceAutoDeviceViewModel : INotifyPropertyChanged
{
    private readonly AttendanceAutoApiClient _api;
    private readonly BiometricSyncService _syncService;

    /// <summary>
    /// Both collections are cleared and refilled in place rather than replaced, so bindings to
    /// these same instances keep seeing the changes.
    /// </summary>
    public ObservableCollection<BiometricDeviceDTO> Devices { get; } = new();
    public ObservableCollection<BiometricRawLogDTO> Logs { get; } = new();

    private BiometricDeviceDTO? _selectedDevice;
    public BiometricDeviceDTO? SelectedDevice
    {
        get => _selectedDevice;
        set { _selectedDevice = value; OnPropertyChanged(); }
    }

    private string _studentNumber = "";
    public string StudentNumber
    {
        get => _studentNumber;
        set { _studentNumber = value; OnPropertyChanged(); }
    }

    private string _deviceUserId = "";
    public string DeviceUserId
    {
        get => _deviceUserId;
        set { _deviceUserId = value; OnPropertyChanged(); }
    }

    private string _rfidUid = "";
    public string RFIDUID
    {
        get => _rfidUid;
        set { _rfidUid = value; OnPropertyChanged(); }
    }

    /// <summary>
    /// Both bounds start at today's date with time 00:00 and are passed to the API as they are,
    /// with no reordering.
    /// </summary>
    private DateTime _fromDate = DateTime.Today;
    public DateTime FromDate
    {
        get => _fromDate;
        set { _fromDate = value; OnPropertyChanged(); }
    }

    private DateTime _toDate = DateTime.Today;
    public DateTime ToDate
    {
        get => _toDate;
        set { _toDate = value; OnPropertyChanged(); }
    }

    private bool _isBusy;
    public bool IsBusy
    {
        get => _isBusy;
        set { _isBusy = value; OnPropertyChanged(); }
    }

    private string _statusMessage = "Ready.";
    public string StatusMessage
    {
        get => _statusMessage;
        set { _statusMessage = value; OnPropertyChanged(); }
    }

    public ICommand LoadDevicesCommand { get; }
    public ICommand SaveStudentMapCommand { get; }
    public ICommand LoadLogsCommand { get; }
    public ICommand ProcessLogsCommand { get; }
    public ICommand SyncDeviceLogsCommand { get; }

    public AttendanceAutoDeviceViewModel(
        AttendanceAutoApiClient api,
        BiometricSyncService syncService)
    {
        _api = api;
        _syncService = syncService;

        LoadDevicesCommand = new AsyncRelayCommand(LoadDevicesAsync);
        SaveStudentMapCommand = new AsyncRelayCommand(SaveStudentMapAsync);
        LoadLogsCommand = new AsyncRelayCommand(LoadLogsAsync);
        ProcessLogsCommand = new AsyncRelayCommand(ProcessLogsAsync);
        SyncDeviceLogsCommand = new AsyncRelayCommand(SyncDeviceLogsAsync);
    }

    /// <summary>
    /// Public, so it can also be called directly, outside the running-flag guard that
    /// AsyncRelayCommand adds.
    /// </summary>
    public async Task LoadDevicesAsync()
    {
        try
        {
            IsBusy = true;
            StatusMessage = "Loading devices...";

            Devices.Clear();

            foreach (var d in await _api.GetDevicesAsync())
                Devices.Add(d);

            // Picks the first loaded device, or null when the API returns none; with null, the
            // sync command stops at its device check.
            SelectedDevice = Devices.FirstOrDefault();

            StatusMessage = $"Loaded {Devices.Count} device(s).";
        }
        catch (Exception ex)
        {
            StatusMessage = "Failed: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task SaveStudentMapAsync()
    {
        try
        {
            // Validation happens before IsBusy is raised, so a rejected form only changes the
            // message.
            if (string.IsNullOrWhiteSpace(StudentNumber))
            {
                StatusMessage = "Student number is required.";
                return;
            }

            // At least one identifier is needed: a device user ID, a card ID, or both.
            if (string.IsNullOrWhiteSpace(DeviceUserId) &&
                string.IsNullOrWhiteSpace(RFIDUID))
            {
                StatusMessage = "Device user ID or RFID card ID is required.";
                return;
            }

            IsBusy = true;
            StatusMessage = "Saving student RFID mapping...";

            // Optional identifiers that are blank are sent as null rather than empty strings, and
            // the others are trimmed. For example, DeviceUserId " 42 " and RFIDUID "   " become
            // "42" and null. The mapping is always sent as active.
            var request = new StudentBiometricMapRequestDTO
            {
                StudentNumber = StudentNumber.Trim(),

                DeviceUserId =
                    string.IsNullOrWhiteSpace(DeviceUserId)
                    ? null
                    : DeviceUserId.Trim(),

                RFIDUID =
                    string.IsNullOrWhiteSpace(RFIDUID)
                    ? null
                    : RFIDUID.Trim(),

                IsActive = true
            };

            await _api.SaveStudentMapAsync(request);

            StatusMessage = "Student RFID mapping saved successfully.";
        }
        catch (Exception ex)
        {
            StatusMessage = "Failed: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task LoadLogsAsync()
    {
        try
        {
            IsBusy = true;
            StatusMessage = "Loading attendance logs...";

            Logs.Clear();

            foreach (var l in await _api.GetLogsAsync(FromDate, ToDate))
                Logs.Add(l);

            StatusMessage = $"Loaded {Logs.Count} log(s).";
        }
        catch (Exception ex)
        {
            StatusMessage = "Failed: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task ProcessLogsAsync()
    {
        try
        {
            IsBusy = true;
            StatusMessage = "Processing biometric attendance...";

            // Server-side processing runs first, and the reload then shows the range's logs. The
            // success text is written after the reload, so it replaces the "Loaded N log(s)"
            // message that LoadLogsAsync sets.
            await _api.ProcessAsync(FromDate, ToDate);

            await LoadLogsAsync();

            StatusMessage =
                "Biometric attendance processed successfully.";
        }
        catch (Exception ex)
        {
            StatusMessage = "Failed: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }
private async Task SyncDeviceLogsAsync()
{
    try
    {
        if (SelectedDevice == null)
        {
            StatusMessage = "Please select a device.";
            return;
        }

        IsBusy = true;
        StatusMessage = "Connecting to biometric device...";

        // The sync service returns the number of logs it synced. That number is reported, and then
        // the list is reloaded for the current FromDate and ToDate.
        var count =
            await _syncService.SyncDeviceLogsAsync(
                SelectedDevice);

        StatusMessage =
            $"{count} attendance log(s) synced successfully.";

        await LoadLogsAsync();
    }
    catch (Exception ex)
    {
        StatusMessage = "Sync failed: " + ex.Message;
    }
    finally
    {
        IsBusy = false;
    }
}

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling property's name, so the setters pass no argument.
    /// </summary>
    private void OnPropertyChanged(
        [CallerMemberName] string? name = null)
    {
        PropertyChanged?.Invoke(
            this,
            new PropertyChangedEventArgs(name));
    }
}

/// <summary>
/// Adapts a Func&lt;Task&gt; to ICommand, with a running flag that blocks overlapping executions.
/// </summary>
public class AsyncRelayCommand : ICommand
{
    private readonly Func<Task> _execute;
    private bool _isRunning;

    public AsyncRelayCommand(Func<Task> execute)
    {
        _execute = execute;
    }

    public bool CanExecute(object? parameter)
    {
        return !_isRunning;
    }

    /// <summary>
    /// Declared async void because ICommand.Execute returns void, so callers cannot await it. Each
    /// of the five methods wrapped in this file catches its own exceptions. The early return also
    /// covers callers that invoke Execute without first checking CanExecute.
    /// </summary>
    public async void Execute(object? parameter)
    {
        if (_isRunning) return;

        try
        {
            _isRunning = true;

            // Raised after the flag is set, so bound controls re-query CanExecute and disable
            // themselves while the task runs.
            CanExecuteChanged?.Invoke(
                this,
                EventArgs.Empty);

            await _execute();
        }
        finally
        {
            // Runs in finally, so the flag is reset and controls are re-enabled even when the task
            // throws.
            _isRunning = false;

            CanExecuteChanged?.Invoke(
                this,
                EventArgs.Empty);
        }
    }

    public event EventHandler? CanExecuteChanged;
}
