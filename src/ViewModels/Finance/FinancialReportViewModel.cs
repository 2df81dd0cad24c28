/*
 * Backs a financial report screen: GenerateReportCommand clears FinancialReports, adds one fixed
 * record dated now, and then sums that collection into TermlyIncome and NetBalance. The other
 * three commands only change StatusMessage. The totals are computed once, when the report is
 * generated, so records added or edited later do not update them. Every property on both classes
 * sets its field through SetProperty, inherited from BaseViewModel.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ObvoTix.ViewModels.Assessment;

namespace ObvoTix.ViewModels.Finance
{
    public class FinancialReportViewModel : BaseViewModel
    {
        private ObservableCollection<FinancialReportRecordViewModel> _financialReports;
        private string _statusMessage;
        private decimal _termlyIncome;
        private decimal _netBalance;

        public FinancialReportViewModel()
        {
            // Created here so GenerateReport can call Clear on the first command. If the setter is
            // later given null, Clear throws, and the catch block turns that into an error status.
            _financialReports = new ObservableCollection<FinancialReportRecordViewModel>();
            GenerateReportCommand = new RelayCommand(GenerateReport);
            ExportCommand = new RelayCommand(Export);
            ExportExcelCommand = new RelayCommand(ExportExcel);
            FeeSummaryCommand = new RelayCommand(FeeSummary);
        }

        public ObservableCollection<FinancialReportRecordViewModel> FinancialReports
        {
            get => _financialReports;
            set => SetProperty(ref _financialReports, value);
        }

        public decimal TermlyIncome
        {
            get => _termlyIncome;
            set => SetProperty(ref _termlyIncome, value);
        }

        public decimal NetBalance
        {
            get => _netBalance;
            set => SetProperty(ref _netBalance, value);
        }

        public string StatusMessage
        {
            get => _statusMessage;
            set => SetProperty(ref _statusMessage, value);
        }

        public ICommand GenerateReportCommand { get; private set; }
        public ICommand ExportCommand { get; private set; }
        public ICommand ExportExcelCommand { get; private set; }
        public ICommand FeeSummaryCommand { get; private set; }

        private void GenerateReport()
        {
            // The report is built synchronously, so this text is replaced by the success or error
            // message before the method returns.
            StatusMessage = "Generating financial report...";
            try
            {
                // Generate report data
                FinancialReports.Clear();
                // The record's NetBalance is assigned directly and is not derived from income and
                // expenses. Here 5,000,000 minus 2,000,000 happens to equal the 3,000,000 given.
                FinancialReports.Add(new FinancialReportRecordViewModel
                {
                    ReportId = 1,
                    ReportType = "Monthly Summary",
                    ReportDate = DateTime.Now,
                    TotalIncome = 5000000m,
                    TotalExpenses = 2000000m,
                    NetBalance = 3000000m,
                    GeneratedBy = "Finance Officer",
                    Period = "January 2026"
                });

                // Calculate totals
                TermlyIncome = FinancialReports.Sum(r => r.TotalIncome);
                // With the single record, TermlyIncome becomes 5,000,000 and NetBalance becomes
                // 3,000,000. An empty collection yields 0 for both, because Sum over no decimals
                // is 0.
                NetBalance = FinancialReports.Sum(r => r.NetBalance);
                StatusMessage = $"✓ Report generated with {FinancialReports.Count} record(s)";
            }
            catch (Exception ex)
            {
                // Any exception from clearing, adding or summing lands here. The collection may
                // already have been cleared, and the totals keep their previous values.
                StatusMessage = $"✗ Error: {ex.Message}";
            }
        }

        /// <summary>
        /// This and the next two handlers only set the status text.
        /// </summary>
        private void Export()
        {
            StatusMessage = "Exporting to PDF...";
        }

        private void ExportExcel()
        {
            StatusMessage = "Exporting to Excel...";
        }

        private void FeeSummary()
        {
            StatusMessage = "Generating fee summary report...";
        }
    }

    /// <summary>
    /// One row of the report. NetBalance is stored separately from TotalIncome and TotalExpenses,
    /// and nothing keeps the three values consistent.
    /// </summary>
    public class FinancialReportRecordViewModel : BaseViewModel
    {
        private int _reportId;
        private string _reportType;
        private DateTime _reportDate;
        private decimal _totalIncome;
        private decimal _totalExpenses;
        private decimal _netBalance;
        private string _generatedBy;
        private string _period;

        public int ReportId
        {
            get => _reportId;
            set => SetProperty(ref _reportId, value);
        }

        public string ReportType
        {
            get => _reportType;
            set => SetProperty(ref _reportType, value);
        }

        public DateTime ReportDate
        {
            get => _reportDate;
            set => SetProperty(ref _reportDate, value);
        }

        public decimal TotalIncome
        {
            get => _totalIncome;
            set => SetProperty(ref _totalIncome, value);
        }

        public decimal TotalExpenses
        {
            get => _totalExpenses;
            set => SetProperty(ref _totalExpenses, value);
        }

        public decimal NetBalance
        {
            get => _netBalance;
            set => SetProperty(ref _netBalance, value);
        }

        public string GeneratedBy
        {
            get => _generatedBy;
            set => SetProperty(ref _generatedBy, value);
        }

        public string Period
        {
            get => _period;
            set => SetProperty(ref _period, value);
        }
    }
}
