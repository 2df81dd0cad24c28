/*
 * Window for fee structures that binds a fee-structure view model, shows a status prompt when
 * loaded, and opens payment or receipt dialogs for the student row a clicked button is tagged
 * with. Saving goes through CommitAndSaveCommand, which first finishes any pending grid edit and
 * then runs the view model's save command only if that command can execute.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ObvoTix.ViewModels.Finance;
using static QuestPDF.Helpers.Colors;

namespace ObvoTix.Pages.Finance
{
    public partial class FeesStructurePage : Window
    {
        private readonly FeeStructureViewModel _viewModel;
        public ICommand CommitAndSaveCommand { get; }

        public FeesStructurePage()
        {
            // The command is created before InitializeComponent, so the property already holds a
            // value while the XAML is being loaded.
            CommitAndSaveCommand = new ObvoTix.ViewModels.RelayCommand(CommitAndSave);
            InitializeComponent();
            _viewModel = new FeeStructureViewModel();
            DataContext = _viewModel;

            Loaded += FeesStructurePage_Loaded;
        }

        private void FeesStructurePage_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel.StatusMessage = "Ready. Select Year, Term and Class, then click Load.";
        }

        private void CommitAndSave()
        {
            // Commit any in-progress grid edit before saving
            FeesStructureDataGrid.CommitEdit(DataGridEditingUnit.Cell, true);
            // The row commit after the cell commit pushes the finished row into its bound item, so
            // the save sees the edited values.
            FeesStructureDataGrid.CommitEdit(DataGridEditingUnit.Row, true);
            // A missing save command, or one whose CanExecute returns false, skips saving without
            // any message.
            if (_viewModel.SaveCommand?.CanExecute(null) == true)
            {
                _viewModel.SaveCommand.Execute(null);
            }
        }

        private void MakePayment_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag must carry the student fee row; any other sender or tag shows a
            // warning and stops.
            if (sender is not Button btn || btn.Tag is not ObvoTix.DTOs.Finance.StudentFeeDTO sf)
            {
                MessageBox.Show("No student selected.", "Payment", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var dlg = new PaymentDialog(sf) { Owner = this };
            bool? result = dlg.ShowDialog();
            // Only a true dialog result updates the status, so cancelling or closing the dialog
            // leaves the message unchanged.
            if (result == true)
            {
                _viewModel.StatusMessage = $"Payment recorded for {sf.FirstName} {sf.LastName}. Receipt generated.";
            }
        }


        private void ViewReceipt_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn || btn.Tag is not ObvoTix.DTOs.Finance.StudentFeeDTO sf)
            {
                MessageBox.Show("No student selected.", "Receipt", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var dlg = new ReceiptViewerDialog(sf) { Owner = this };
            // The dialog result is not read, so closing the receipt viewer changes nothing on this
            // page.
            dlg.ShowDialog();
        }
    }
}
