using System.Windows;

namespace ObvoTix.Pages.Help
{
    /// <summary>
    /// Short help on what each dashboard button opens.
    /// </summary>
    public partial class HelpWindow : Window
    {
        public HelpWindow()
        {
            InitializeComponent();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
