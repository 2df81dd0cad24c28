/*
 * Dashboard window bound to a FinanceDashboardViewModel created in the constructor. Data loads on
 * the Loaded event, and an error box shows any LoadAsync exception. Buttons open fee windows as
 * owned non-modal children, and a mouse event on a selected payment shows its receipt in a modal
 * viewer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObvoTix.ViewModels.Finance;
using ObvoTix.Pages.Finance;
using ObvoTix.DTOs.Finance;
namespace ObvoTix.Pages.Finance
{
    public partial class FinanceDashboard : Window
    {
        private readonly FinanceDashboardViewModel _viewModel;

        public FinanceDashboard()
        {
            InitializeComponent();
            _viewModel = new FinanceDashboardViewModel();
            DataContext = _viewModel;

            // Loading waits for Loaded rather than running in the constructor, so the window is
            // displayed before the view model fills.
            Loaded += FinanceDashboard_Loaded;
        }

        private async void FinanceDashboard_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                await _viewModel.LoadAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"Failed to load finance dashboard:\n{ex.Message}",
                    "Finance Dashboard",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void FeeTypes_Click(object sender, RoutedEventArgs e)
        {
            OpenWindow(new FeeTypePage());
        }

        private void FeeStructure_Click(object sender, RoutedEventArgs e)
        {
            OpenWindow(new FeesStructurePage());
        }

        private void Payments_Click(object sender, RoutedEventArgs e)
        {
            OpenWindow(new FeesManagementPage());
        }

        private void Admin_Click(object sender, RoutedEventArgs e)
        {
        }

        private void OpenWindow(Window window)
        {
            // Owner is set before Show so that CenterOwner can centre the child over this window;
            // an owned window also stays above this one and closes with it.
            window.Owner = this;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.Show();
        }

        private async void OpenReceipt(object sender, MouseButtonEventArgs e)
        {
            // Returns silently without the view model or a selected payment.
            if (DataContext is not FinanceDashboardViewModel viewModel ||
                viewModel.SelectedPayment == null)
                return;

            var receipt = await viewModel.GetReceiptByNumberAsync(viewModel.SelectedPayment.ReceiptNumber);

            if (receipt == null)
            {
                MessageBox.Show(
                    "Receipt not found.",
                    "Receipt",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            var receiptWindow = new ReceiptViewerDialog(receipt)
            {
                Owner = this
            };

            receiptWindow.ShowDialog();
        }
    }
}
