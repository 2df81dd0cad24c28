using System.Windows;
using ObvoTix.ViewModels.Finance;

namespace ObvoTix.Pages.Finance
{
    /// <summary>
    /// Balances of the previous term for a class: record an action per student and post the carried
    /// balances into the new term.
    /// </summary>
    public partial class PreviousTermBalanceActionPage : Window
    {
        private readonly PreviousTermBalanceActionViewModel _viewModel = new();

        public PreviousTermBalanceActionPage()
        {
            InitializeComponent();
            DataContext = _viewModel;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The year, term and class pickers are filled only here.
            await _viewModel.LoadDefaultsAsync();
        }
    }
}
