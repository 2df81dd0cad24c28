/*
 * Binds a ReceiptDTO as the DataContext and enables Print only when one is present. ShowReceipt is
 * the single place that sets the receipt, the binding, the status text and the Print button.
 */
using System;
using System.Windows;
using ObvoTix.DTOs.Finance;
using ObvoTix.Services.Finance;

namespace ObvoTix.Pages.Finance
{
    /// <summary>
    /// Shows one payment receipt with Print and Close. Built either from a receipt already at hand
    /// or from a student's fee record, whose latest receipt is fetched when the window loads.
    /// </summary>
    public partial class ReceiptViewerDialog : Window
    {
        private ReceiptDTO? _receipt;

        public ReceiptViewerDialog(ReceiptDTO receipt)
        {
            InitializeComponent();
            ShowReceipt(receipt);
        }

        public ReceiptViewerDialog(StudentFeeDTO studentFee)
        {
            InitializeComponent();
            // Starts empty with Print disabled. The Loaded handler then fetches by StudentTermId
            // with empty year and term.
            ShowReceipt(null);
            txtStatus.Text = "Loading the latest receipt...";
            Loaded += async (_, _) =>
            {
                try
                {
                    var receipt = await new ReceiptService().GetReceiptForStudentAsync(studentFee.StudentTermId, "", "");
                    ShowReceipt(receipt);
                    // ShowReceipt clears the status, so the not-found text must be set after it.
                    if (receipt == null)
                        txtStatus.Text = $"No receipt found for {studentFee.StudentNumber}.";
                }
                catch (Exception ex)
                {
                    // On failure the dialog stays empty, with Print disabled since the
                    // constructor.
                    txtStatus.Text = "Failed to load the receipt: " + ex.Message;
                }
            };
        }

        private void ShowReceipt(ReceiptDTO? receipt)
        {
            _receipt = receipt;
            DataContext = receipt;
            txtStatus.Text = "";
            btnPrint.IsEnabled = receipt != null;
        }

        private async void Print_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens without a receipt; ShowReceipt also disables the button in that
            // case.
            if (_receipt == null) return;
            bool printed = await new PrintService().PrintReceiptAsync(_receipt);
            txtStatus.Text = printed ? "Receipt sent to the printer." : "Receipt was not printed.";
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
