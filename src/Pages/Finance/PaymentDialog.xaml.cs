/*
 * The constructor fills read-only text from the StudentFeeDTO and proposes an amount. Ok_Click
 * then validates the typed amount and turns the form into PaymentData before closing with
 * DialogResult true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ObvoTix.DTOs.Finance;

namespace ObvoTix.Pages.Finance
{
    /// <summary>
    /// Collects one payment for a student. It records nothing itself: the caller posts PaymentData
    /// after DialogResult is true.
    /// </summary>
    public partial class PaymentDialog : Window
    {
        private readonly StudentFeeDTO _student;

        public PaymentDTO PaymentData { get; private set; } = new();

        public PaymentDialog(StudentFeeDTO student)
        {
            InitializeComponent();
            _student = student;

            // Trim strips only the ends, so an empty OtherName leaves no trailing gap, but an
            // empty middle part still leaves extra spaces inside.
            txtStudent.Text = $"{student.StudentNumber}  {student.LastName} {student.FirstName} {student.OtherName}".Trim();
            txtClass.Text = $"{student.ClassName}  {student.Section}  {student.PaymentCode}".Trim();
            txtBalances.Text = $"Expected: {student.ExpectedFee:N2}   Paid: {student.PaidAmount:N2}   " +
                               $"Outstanding: {student.OutstandingBalance:N2}   {student.PaymentStatus}";
            // A zero or credit balance leaves the amount box empty so the user must type one; the
            // 0.## format shows 1250.50 as 1250.5.
            if (student.OutstandingBalance > 0)
                txtAmount.Text = student.OutstandingBalance.ToString("0.##");
            dpDate.SelectedDate = DateTime.Today;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // TryParse uses the current culture; unparsable text, zero or a negative amount keeps
            // the dialog open.
            if (!decimal.TryParse(txtAmount.Text, out var amount) || amount <= 0)
            {
                MessageBox.Show("Enter a valid amount.", "Payment", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The chosen day is kept and the current clock time is added, so a picked day at 00:00
            // plus now 14:05 gives that day at 14:05. With no method selected it falls back to
            // Cash.
            PaymentData = new PaymentDTO
            {
                StudentTermId = _student.StudentTermId,
                Amount = amount,
                PaymentDate = (dpDate.SelectedDate ?? DateTime.Today).Date + DateTime.Now.TimeOfDay,
                PaymentMethod = (cmbMethod.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "Cash",
                ReferenceNumber = txtReference.Text,
                Notes = txtNotes.Text,
                ReceivedBy = Environment.UserName
            };
            // Setting DialogResult closes the modal window and makes ShowDialog return true; the
            // early return above leaves it unset.
            DialogResult = true;
        }
    }
}
