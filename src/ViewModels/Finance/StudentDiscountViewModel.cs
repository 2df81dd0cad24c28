/*
 * Backs a fee discount screen. The year, term, class, section and search filters feed one ledger
 * query through the fee service, and its rows fill Students. The three totals are sums over those
 * rows and are announced again after each load. Picking a row copies its current discount into the
 * editable amount field. Saving sends that amount and the reason for the row's student term, then
 * reloads the ledger if the save succeeds. Grid edits go through UpdateDiscountAsync, which saves
 * the row's own amount without reloading.
 */
using ObvoTix.DTOs.Finance;
using ObvoTix.Services.Finance;
using ObvoTix.ViewModels.Assessment;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using IFeeService = ObvoTix.Services.Finance.IFeeService;
using PickerDataService = ObvoTix.Services.PickerDataService;

namespace ObvoTix.ViewModels.Finance;

public class StudentDiscountViewModel : BaseViewModel
{
    private readonly IFeeService _feeService = new FeeService();

    public PickerDataService PickerDataService { get; } = new PickerDataService();

    public ObservableCollection<StudentDiscountLedgerDTO> Students { get; } = new();

    /// <summary>
    /// The empty first entry means no section filter: LoadStudentsAsync sends null in place of a
    /// blank section.
    /// </summary>
    public ObservableCollection<string> SectionOptions { get; } = new()
    {
        "",
        "DAY",
        "BOARDING"
    };

    private string _selectedYear = "";
    public string SelectedYear
    {
        get => _selectedYear;
        set
        {
            _selectedYear = value;
            OnPropertyChanged();
        }
    }

    private string _selectedTerm = "";
    public string SelectedTerm
    {
        get => _selectedTerm;
        set
        {
            _selectedTerm = value;
            OnPropertyChanged();
        }
    }

    private string _selectedClass = "";
    public string SelectedClass
    {
        get => _selectedClass;
        set
        {
            _selectedClass = value;
            OnPropertyChanged();
        }
    }

    private string _selectedSection = "";
    public string SelectedSection
    {
        get => _selectedSection;
        set
        {
            _selectedSection = value;
            OnPropertyChanged();
        }
    }

    private string _searchText = "";
    public string SearchText
    {
        get => _searchText;
        set
        {
            _searchText = value;
            OnPropertyChanged();
        }
    }

    private StudentDiscountLedgerDTO? _selectedStudent;
    public StudentDiscountLedgerDTO? SelectedStudent
    {
        get => _selectedStudent;
        set
        {
            _selectedStudent = value;
            OnPropertyChanged();

            // Selecting a row loads its stored discount into the form and clears the reason.
            // Setting the selection to null leaves the form as it was.
            if (value != null)
            {
                DiscountAmount = value.DiscountAmount;
                DiscountReason = "";
                StatusMessage = $"Selected {value.StudentName}";
            }
        }
    }

    private decimal _discountAmount;
    public decimal DiscountAmount
    {
        get => _discountAmount;
        set
        {
            _discountAmount = value;
            OnPropertyChanged();
        }
    }

    private string _discountReason = "";
    public string DiscountReason
    {
        get => _discountReason;
        set
        {
            _discountReason = value;
            OnPropertyChanged();
        }
    }

    private bool _isLoading;
    public bool IsLoading
    {
        get => _isLoading;
        set
        {
            _isLoading = value;
            OnPropertyChanged();
        }
    }

    private string _statusMessage = "Ready";
    public string StatusMessage
    {
        get => _statusMessage;
        set
        {
            _statusMessage = value;
            OnPropertyChanged();
        }
    }

    public ICommand LoadCommand { get; }
    public ICommand SaveDiscountCommand { get; }
    public ICommand ClearCommand { get; }

    public StudentDiscountViewModel()
    {
        // Filters start from the picker service defaults. The class is the first non-blank class
        // name, or empty when there is none.
        SelectedYear = PickerDataService.DefaultYear;
        SelectedTerm = PickerDataService.DefaultTerm;
        SelectedClass = PickerDataService.Classes.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x)) ?? "";

        // Only the load command is given a predicate, and it is tied to IsLoading; the save and
        // clear commands get none.
        LoadCommand = new RelayCommand(async _ => await LoadStudentsAsync(), _ => !IsLoading);
        SaveDiscountCommand = new RelayCommand(async _ => await SaveDiscountAsync());
        ClearCommand = new RelayCommand(_ => ClearForm());
    }

    /// <summary>
    /// Computed on each read from the loaded rows. They are not raised when Students changes, so
    /// code that changes the rows must raise them itself. For example, rows with allocated fees
    /// 1000 and 800 and discounts 100 and 0 give 1800 and 100. The expected total adds up each
    /// row's ExpectedFee as the service supplies it.
    /// </summary>
    public decimal TotalAllocatedFees => Students.Sum(x => x.AllocatedFee);
    public decimal TotalDiscounts => Students.Sum(x => x.DiscountAmount);
    public decimal TotalExpectedAfterDiscount => Students.Sum(x => x.ExpectedFee);

    private async Task LoadStudentsAsync()
    {
        try
        {
            IsLoading = true;
            StatusMessage = "Loading discount ledger...";
            // Cleared before the query, so a reload never mixes old and new rows.
            Students.Clear();

            // A blank section or search is sent as null, and the status filter is always ACTIVE.
            var rows = await _feeService.GetStudentDiscountLedgerAsync(
                SelectedYear,
                SelectedTerm,
                SelectedClass,
                string.IsNullOrWhiteSpace(SelectedSection) ? null : SelectedSection,
                string.IsNullOrWhiteSpace(SearchText) ? null : SearchText,
                "ACTIVE");

            foreach (var row in rows)
                Students.Add(row);

            OnPropertyChanged(nameof(TotalAllocatedFees));
            OnPropertyChanged(nameof(TotalDiscounts));
            OnPropertyChanged(nameof(TotalExpectedAfterDiscount));

            StatusMessage = $"Loaded {Students.Count} student(s).";
        }
        catch (Exception ex)
        {
            // Errors go both to the status line and to a modal dialog.
            StatusMessage = ex.Message;
            MessageBox.Show(ex.Message, "Discounts", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            IsLoading = false;
        }
    }

    private bool CanSaveDiscount()
    {
        return SelectedStudent != null
            && SelectedStudent.DiscountAmount > 0
            && !IsLoading;
    }

    private async Task SaveDiscountAsync()
    {
        if (SelectedStudent == null)
        {
            StatusMessage = "Select a student first.";
            return;
        }

        // The amount and reason saved are the ones typed in the DiscountAmount and DiscountReason
        // form fields.
        if (DiscountAmount <= 0)
        {
            // Zero counts as invalid too, so this path cannot set a discount to 0.
            StatusMessage = "Enter a valid discount amount.";
            return;
        }

        try
        {
            IsLoading = true;
            StatusMessage = "Saving discount...";

            // The class comes from the current filter, while the section comes from the selected
            // row. Username is the operating-system user name of the current session.
            var request = new StudentFeeDiscountRequestDTO
            {
                StudentTermId = SelectedStudent.StudentTermId,
                StudentNumber = SelectedStudent.StudentNumber,
                AcademicYear = SelectedYear,
                Term = SelectedTerm,
                Class = SelectedClass,
                Section = SelectedStudent.Section,
                Amount = DiscountAmount,
                Reason = DiscountReason,
                Username = Environment.UserName
            };

            var success = await _feeService.SaveStudentFeeDiscountAsync(request);

            StatusMessage = success
                ? "Discount saved successfully."
                : "Failed to save discount.";

            // Only a successful save reloads, so the grid and totals then show the service's
            // updated figures. A false result leaves the rows unchanged.
            if (success)
            {
                await LoadStudentsAsync();
            }
        }
        catch (Exception ex)
        {
            StatusMessage = ex.Message;
            MessageBox.Show(ex.Message, "Discount Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            IsLoading = false;
        }
    }
    /// <summary>
    /// Used for inline grid edits: the reason is fixed, no amount check is made, and exceptions
    /// are not caught here. The status tells whether the service saved it; only the discount and
    /// expected totals are refreshed.
    /// </summary>
    public async Task UpdateDiscountAsync(StudentFeeLedgerDTO student)
    {
        // Builds the same request shape as SaveDiscountAsync, but takes the student term, number,
        // section and amount from the edited row itself rather than from SelectedStudent or the
        // form fields.
        var request = new StudentFeeDiscountRequestDTO
        {
            StudentTermId = student.StudentTermId,
            StudentNumber = student.StudentNumber,
            AcademicYear = SelectedYear,
            Term = SelectedTerm,
            Class = SelectedClass,
            Section = student.Section,
            Amount = student.DiscountAmount,
            Reason = "Inline edit",
            Username = Environment.UserName
        };

        var success = await _feeService.SaveStudentFeeDiscountAsync(request);
        StatusMessage = success ? "Discount saved successfully." : "Failed to save discount.";

        // These raises trigger no reload; the sums are recomputed from whatever Students holds
        // when the UI reads them.
        OnPropertyChanged(nameof(TotalDiscounts));
        OnPropertyChanged(nameof(TotalExpectedAfterDiscount));
    }

    /// <summary>
    /// Resets only the form fields; the selected row and the loaded ledger stay as they are.
    /// </summary>
    private void ClearForm()
    {
        DiscountAmount = 0;
        DiscountReason = "";
    }
}
