/*
 * Window that creates its own fee-type view model, sets it as the data context, and asynchronously
 * loads its data once the window has loaded.
 */
using System.Windows;
using ObvoTix.ViewModels.Finance;

namespace ObvoTix.Pages.Finance
{
    public partial class FeeTypePage : Window
    {
        private readonly FeeTypeViewModel _viewModel;

        public FeeTypePage()
        {
            InitializeComponent();

            _viewModel = new FeeTypeViewModel();
            DataContext = _viewModel;

            Loaded += async (_, _) => await _viewModel.LoadAsync();
        }
    }
}
