/*
 * Opens a window that lists attendance devices. The constructor builds an API client and a
 * biometric sync service over one HttpClient taken from the factory's Local endpoint, and passes
 * both to the view model that becomes the data context. The device list is fetched once the window
 * raises Loaded, so loading starts after the window exists.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Net.Http;
using ObvoTix.Services;
using ObvoTix.Services.Attendance;
using ObvoTix.Services.AttendanceAuto;
using ObvoTix.ViewModels.Attendance;

namespace ObvoTix.Pages.Attendance
{
    public partial class AttendanceAutoDevicePage : Window
    {
        private readonly AttendanceAutoDeviceViewModel _viewModel;

        public AttendanceAutoDevicePage()
        {
            InitializeComponent();

            // Create the required services
            var httpClient = ApiClientFactory.GetClient(ApiClientFactory.ApiEndpoint.Local);
            var apiClient = new AttendanceAutoApiClient(httpClient);
            var biometricService = new BiometricSyncService(httpClient);

            _viewModel = new AttendanceAutoDeviceViewModel(apiClient, biometricService);
            DataContext = _viewModel;

            Loaded += AttendanceAutoDevicePage_Loaded;
        }

        private async void AttendanceAutoDevicePage_Loaded(object sender, RoutedEventArgs e)
        {
            await _viewModel.LoadDevicesAsync();
        }
    }
}
