using ObvoTix.Models;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;

namespace ObvoTix.Pages.UserControls
{
    public partial class NotificationToast : UserControl
    {
        public NotificationToast()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows a toast for the notification in the panel for about 7 seconds, then animates it
        /// out and removes it. Call on the panel's dispatcher.
        /// </summary>
        public static async Task ShowIn(Panel panel, NotificationMessage notification)
        {
            var toast = new NotificationToast { DataContext = notification };
            toast.SetBackground(notification.Background);
            panel.Children.Add(toast);
            toast.AnimateIn();
            await Task.Delay(7000);
            toast.AnimateOut();
            await Task.Delay(300);
            panel.Children.Remove(toast);
        }

        /// <summary>Set background colour by hex string</summary>
        public void SetBackground(string hexColor)
        {
            try
            {
                // A string BrushConverter cannot parse throws, and the catch falls back to the
                // same blue the XAML border starts with.
                ToastBorder.Background = (Brush)new BrushConverter().ConvertFromString(hexColor);
            }
            catch
            {
                ToastBorder.Background = (Brush)new BrushConverter().ConvertFromString("#2563EB");
            }
        }

        /// <summary>Trigger the toast-in animation</summary>
        public void AnimateIn()
        {
            // The border starts at opacity 0 and 40 px to the right, so the toast stays hidden
            // until this runs.
            var storyboard = (System.Windows.Media.Animation.Storyboard)FindResource("ToastIn");
            storyboard.Begin();
        }

        /// <summary>Trigger the toast-out animation</summary>
        public void AnimateOut()
        {
            var storyboard = (System.Windows.Media.Animation.Storyboard)FindResource("ToastOut");
            storyboard.Begin();
        }
    }
}
