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
            Progress.Value = percent;
        }

        public void SetServer(string url)
        {
            try
            {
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
               var toast = new NotificationToast
                {
                    DataContext = notification
                };

                toast.SetBackground(notification.Background);

                if (NotificationPanel == null)
                    return;

                NotificationPanel.Children.Add(toast);

                toast.AnimateIn();

                await Task.Delay(7000);

                toast.AnimateOut();

                await Task.Delay(300);

                NotificationPanel.Children.Remove(toast);
            });
        }
        protected override void OnClosed(EventArgs e)
        {
            NotificationService.OnNotification -= ShowNotification;
            base.OnClosed(e);
        }
    }
}
