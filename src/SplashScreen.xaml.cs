/*
 * Splash window that shows startup status, a progress value and the server host, which callers set
 * through UpdateStatus and SetServer. It also shows toasts from NotificationService until it
 * closes.
 */
using ObvoTix.Models;
using ObvoTix.Pages.UserControls;
using ObvoTix.Services;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace ObvoTix
{
    public partial class SplashScreen : Window
    {
        public SplashScreen()
        {
            InitializeComponent();

            NotificationService.OnNotification += ShowNotification;
           
        }

        public void UpdateStatus(string message, int percent)
        {
            StatusText.Text = message;
            // ProgressBar coerces Value into its Minimum to Maximum range.
            Progress.Value = percent;
        }

        public void SetServer(string url)
        {
            try
            {
                // A full URL is cut to its host name. A string that Uri cannot parse, such as a
                // bare host with no scheme, is shown whole.
                var host = new Uri(url).Host;
                ServerText.Text = $"Server: {host}";
            }
            catch
            {
                ServerText.Text = $"Server: {url}";
            }
        }

        async void ShowNotification(NotificationMessage notification)
        {
            await Dispatcher.InvokeAsync(async () =>
            {
                if (NotificationPanel == null)
                    return;

                // The toast is awaited inside the dispatcher call, so it is added on the UI
                // thread.
                await NotificationToast.ShowIn(NotificationPanel, notification);
            });
        }
        protected override void OnClosed(EventArgs e)
        {
            // The event is static, so the handler is removed here to stop toasts going to the
            // closed splash window.
            NotificationService.OnNotification -= ShowNotification;
            base.OnClosed(e);
        }
    }
}
