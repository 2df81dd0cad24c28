/*
 * Backs a fee payment screen: History and Refresh replace PaymentRecords with one fixed completed
 * payment dated now. Both that load and ProcessPayment end by calling CalculateCollections, which
 * derives TodaysCollection and PaymentsProcessed from the records currently held. The remaining
 * commands only set StatusMessage. Status is compared with the exact string "Completed", so a
 * record with any other spelling or case counts toward neither total.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ObvoTix.ViewModels.Assessment;

namespace ObvoTix.ViewModels.Finance
{
    public class PaymentProcessingViewModel : BaseViewModel
    {
        private ObservableCollection<PaymentRecordViewModel> _paymentRecords;
        private string _statusMessage;
        private decimal _todaysCollection;
        private int _paymentsProcessed;

        public PaymentProcessingViewModel()
        {
            // Created here so Clear and the LINQ queries have a collection to work on. If null is
            // assigned through the setter, CalculateCollections throws. ProcessPayment catches
            // that, but History and Refresh do not.
            _paymentRecords = new ObservableCollection<PaymentRecordViewModel>();
            NewPaymentCommand = new RelayCommand(NewPayment);
            ProcessPaymentCommand = new RelayCommand(ProcessPayment);
            PrintReceiptCommand = new RelayCommand(PrintReceipt);
            EmailReceiptCommand = new RelayCommand(EmailReceipt);
            HistoryCommand = new RelayCommand(History);
            RefreshCommand = new RelayCommand(Refresh);
        }

        public ObservableCollection<PaymentRecordViewModel> PaymentRecords
        {
            get => _paymentRecords;
            set => SetProperty(ref _paymentRecords, value);
        }

        public decimal TodaysCollection
        {
            get => _todaysCollection;
            set => SetProperty(ref _todaysCollection, value);
        }

        public int PaymentsProcessed
        {
            get => _paymentsProcessed;
            set => SetProperty(ref _paymentsProcessed, value);
        }

        public string StatusMessage
        {
            get => _statusMessage;
            set => SetProperty(ref _statusMessage, value);
        }

        public ICommand NewPaymentCommand { get; private set; }
        public ICommand ProcessPaymentCommand { get; private set; }
        public ICommand PrintReceiptCommand { get; private set; }
        public ICommand EmailReceiptCommand { get; private set; }
        public ICommand HistoryCommand { get; private set; }
        public ICommand RefreshCommand { get; private set; }

        private void NewPayment()
        {
            StatusMessage = "Preparing new payment entry...";
        }

        private void ProcessPayment()
        {
            // This text is replaced at once by the success message on the next line. The success
            // message is set before CalculateCollections runs, so if the calculation throws, the
            // catch block overwrites it with the error.
            StatusMessage = "Processing payment...";
            try
            {
                StatusMessage = "✓ Payment processed successfully";
                // ProcessPayment adds no record. The totals therefore reflect only what
                // PaymentRecords already holds.
                CalculateCollections();
            }
            catch (Exception ex)
            {
                StatusMessage = $"✗ Error: {ex.Message}";
            }
        }

        private void PrintReceipt()
        {
            StatusMessage = "Printing receipt...";
        }

        private void EmailReceipt()
        {
            StatusMessage = "Emailing receipt...";
        }

        private void History()
        {
            // Nothing after the load changes the status, so this message stays in place once
            // loading has finished.
            StatusMessage = "Loading payment history...";
            LoadPaymentHistory();
        }

        private void Refresh()
        {
            // Performs the same reload without touching StatusMessage and without a try/catch, so
            // exceptions reach the command's caller.
            LoadPaymentHistory();
        }

        private void LoadPaymentHistory()
        {
            // Clearing first means repeated History or Refresh calls leave exactly one record
            // instead of adding a duplicate each time.
            PaymentRecords.Clear();
            PaymentRecords.Add(new PaymentRecordViewModel
            {
                PaymentId = 1,
                ReceiptNumber = "RCP/2026/001",
                StudentId = 101,
                StudentAdmissionNumber = "ADM/2026/001",
                StudentName = "John Doe",
                StudentClassTerm = "Form 1 - Term 1",
                Amount = 25000m,
                PaymentMethod = "Cash",
                TransactionId = "TXN/2026/001",
                PaymentDate = DateTime.Now,
                Status = "Completed"
            });
            
            // Recalculates so the totals match the contents that were just reloaded.
            CalculateCollections();
        }

        private void CalculateCollections()
        {
            // The date is read once, so every record is compared against the same day even if
            // midnight passes during the query. Only the date parts are compared, so time of day
            // is ignored. After a reload, the single record, dated now and completed for 25,000,
            // gives TodaysCollection 25,000 and PaymentsProcessed 1.
            DateTime today = DateTime.Now.Date;
            TodaysCollection = PaymentRecords
                .Where(p => p.PaymentDate.Date == today && p.Status == "Completed")
                .Sum(p => p.Amount);
            
            // Counts completed payments on any date, whereas TodaysCollection covers only today. A
            // completed payment dated yesterday therefore raises this count but not the collection
            // total.
            PaymentsProcessed = PaymentRecords.Count(p => p.Status == "Completed");
        }
    }

    /// <summary>
    /// One payment row. Its Status text and PaymentDate are the only fields CalculateCollections
    /// filters on.
    /// </summary>
    public class PaymentRecordViewModel : BaseViewModel
    {
        private int _paymentId;
        private int _studentId;
        private string _receiptNumber;
        private string _studentAdmissionNumber;
        private string _studentName;
        private string _studentClassTerm;
        private decimal _amount;
        private DateTime _paymentDate;
        private string _paymentMethod;
        private string _transactionId;
        private string _status;

        public int PaymentId
        {
            get => _paymentId;
            set => SetProperty(ref _paymentId, value);
        }

        public int StudentId
        {
            get => _studentId;
            set => SetProperty(ref _studentId, value);
        }

        public string ReceiptNumber
        {
            get => _receiptNumber;
            set => SetProperty(ref _receiptNumber, value);
        }

        public string StudentAdmissionNumber
        {
            get => _studentAdmissionNumber;
            set => SetProperty(ref _studentAdmissionNumber, value);
        }

        public string StudentName
        {
            get => _studentName;
            set => SetProperty(ref _studentName, value);
        }

        public string StudentClassTerm
        {
            get => _studentClassTerm;
            set => SetProperty(ref _studentClassTerm, value);
        }

        public decimal Amount
        {
            get => _amount;
            set => SetProperty(ref _amount, value);
        }

        public DateTime PaymentDate
        {
            get => _paymentDate;
            set => SetProperty(ref _paymentDate, value);
        }

        public string PaymentMethod
        {
            get => _paymentMethod;
            set => SetProperty(ref _paymentMethod, value);
        }

        public string TransactionId
        {
            get => _transactionId;
            set => SetProperty(ref _transactionId, value);
        }

        public string Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }
    }
}
