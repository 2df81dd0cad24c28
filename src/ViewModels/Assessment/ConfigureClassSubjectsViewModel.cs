/*
 * Backs a screen that picks an academic year, term and class, loads every subject merged with that
 * class's saved offering, and saves the offered subset back through OptionalSubjectsApiClient. The
 * school-type checkbox setters rebuild FilteredClasses from PickerDataService.Classes and may
 * reset SelectedClass. LoadSubjectsAsync fills blank selections with defaults, records which year,
 * term and class it loaded, and rebuilds Subjects. SaveCurrentConfigurationAsync writes to those
 * recorded values, so it saves to what was loaded even if the pickers have changed since.
 * SaveConfigurationToTargetAsync sends the same offered subjects to an explicit year, term and
 * class, and IsLoading is raised around loading and the Save command.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using ObvoTix.DTOs.Assessment;
using ObvoTix.Services;
using ObvoTix.ViewModels;

namespace ObvoTix.ViewModels.Assessment;

public class ConfigureClassSubjectsViewModel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler?
        PropertyChanged;

    void OnPropertyChanged(string name)
    {
        PropertyChanged?.Invoke(this,
            new PropertyChangedEventArgs(name));
    }

    /// <summary>
    /// Years and Terms hand out PickerDataService's own collections; this class raises no
    /// notifications for them.
    /// </summary>
    public ObservableCollection<string> Years => PickerDataService.Years;
    public ObservableCollection<string> Terms => PickerDataService.Terms;

    private ObservableCollection<string> _filteredClasses = new();

    // Filtered Classes based on SchoolType checkboxes
    public ObservableCollection<string> FilteredClasses
    {
        get => _filteredClasses;
        // RefreshFilteredClasses replaces the whole collection through this setter, so bound lists
        // rebind to the new instance and get the notification.
        set
        {
            _filteredClasses = value;
            OnPropertyChanged(nameof(FilteredClasses));
        }
    }

    private ObservableCollection<ClassSubjectWithOfferDTO> _subjects =
        new();

    /// <summary>
    /// LoadSubjectsAsync edits this collection in place with Clear and Add, so bound views follow
    /// through collection-change events rather than this setter.
    /// </summary>
    public ObservableCollection<ClassSubjectWithOfferDTO> Subjects
    {
        get => _subjects;
        set { _subjects = value; OnPropertyChanged(nameof(Subjects)); }
    }

    private ClassSubjectWithOfferDTO? _selectedSubject;
    public ClassSubjectWithOfferDTO? SelectedSubject
    {
        get => _selectedSubject;
        set { _selectedSubject = value;
              OnPropertyChanged(nameof(SelectedSubject)); }
    }

    private bool _isLoading;
    public bool IsLoading
    {
        get => _isLoading;
        // The equality guard skips a notification when the value does not change.
        set { if (_isLoading == value) return; _isLoading = value;
              OnPropertyChanged(nameof(IsLoading)); }
    }

    /// <summary>
    /// The property initializer runs before the constructor body, so the constructor can already
    /// read DefaultYear and DefaultTerm.
    /// </summary>
    public PickerDataService PickerDataService { get; } = new();

    // Year, term and class whose subjects are currently held in Subjects.
    private string _loadedYear = "";
    private string _loadedTerm = "";
    private string _loadedClass = "";
    /// <summary>
    /// One client instance is created per view model and serves every load and save.
    /// </summary>
    private readonly OptionalSubjectsApiClient _optionalSubjectsApi =
        OptionalSubjectsApiClient.CreateDefault();

    private string _selectedYear = "";

    public string SelectedYear
    {
        get => _selectedYear;
        set
        {
            // A null from a binding becomes "", so the IsNullOrWhiteSpace checks in the load and
            // save methods always receive a non-null string.
            _selectedYear = value ?? "";
            OnPropertyChanged(nameof(SelectedYear));
        }
    }

    private string _selectedTerm = "";

    public string SelectedTerm
    {
        get => _selectedTerm;
        set
        {
            _selectedTerm = value ?? "";
            OnPropertyChanged(nameof(SelectedTerm));
        }
    }

    private string _selectedClass = "";

    public string SelectedClass
    {
        get => _selectedClass;
        set
        {
            _selectedClass = value ?? "";
            OnPropertyChanged(nameof(SelectedClass));
        }
    }

    public ICommand SaveCommand { get; }
    public ICommand CancelCommand { get; }

    public bool IsFilterVisible { get; set; } = true;

    // School type filtering
    private bool _isNurserySelected;
    private bool _isKindergartenSelected;
    private bool _isPrimarySelected;
    /// <summary>
    /// Only Secondary starts checked, so the first list shows only classes whose names start with
    /// SENIOR.
    /// </summary>
    private bool _isSecondarySelected = true;
    private bool _isTertiarySelected;
    private bool _isUniversitySelected;

    /// <summary>
    /// Each checkbox setter notifies and then immediately rebuilds FilteredClasses, so toggling
    /// three boxes rebuilds the list three times.
    /// </summary>
    public bool IsNurserySelected
    {
        get => _isNurserySelected;
        set
        {
            _isNurserySelected = value;
            OnPropertyChanged(nameof(IsNurserySelected));
            RefreshFilteredClasses();
        }
    }

    public bool IsKindergartenSelected
    {
        get => _isKindergartenSelected;
        set
        {
            _isKindergartenSelected = value;
            OnPropertyChanged(nameof(IsKindergartenSelected));
            RefreshFilteredClasses();
        }
    }

    public bool IsPrimarySelected
    {
        get => _isPrimarySelected;
        set
        {
            _isPrimarySelected = value;
            OnPropertyChanged(nameof(IsPrimarySelected));
            RefreshFilteredClasses();
        }
    }

    public bool IsSecondarySelected
    {
        get => _isSecondarySelected;
        set
        {
            _isSecondarySelected = value;
            OnPropertyChanged(nameof(IsSecondarySelected));
            RefreshFilteredClasses();
        }
    }

    public bool IsTertiarySelected
    {
        get => _isTertiarySelected;
        set
        {
            _isTertiarySelected = value;
            OnPropertyChanged(nameof(IsTertiarySelected));
            RefreshFilteredClasses();
        }
    }

    public bool IsUniversitySelected
    {
        get => _isUniversitySelected;
        set
        {
            _isUniversitySelected = value;
            OnPropertyChanged(nameof(IsUniversitySelected));
            RefreshFilteredClasses();
        }
    }

    private string _selectedStream = "";

    public string SelectedStream
    {
        get => _selectedStream;
        set
        {
            _selectedStream = value ?? "";
            OnPropertyChanged(nameof(SelectedStream));
        }
    }

    public ConfigureClassSubjectsViewModel()
    {
        IsLoading = false;
        // Default to loaded defaults so Load Subjects works immediately
        SelectedYear = PickerDataService.DefaultYear;
        SelectedTerm = PickerDataService.DefaultTerm;
        SelectedStream = "";

        // Initialize filtered classes based on default checkboxes
        // Defaults: IsSecondarySelected = true (SchoolType), Primary = false
        RefreshFilteredClasses();

        // Default to blank
        SelectedClass = "";

        // SaveAsync catches its own exceptions and reports them in a message box.
        SaveCommand = new RelayCommand(async () => await SaveAsync());
        CancelCommand = new RelayCommand(Cancel);
    }

    /// <summary>
    /// Keeps each class from PickerDataService.Classes that matches a checked school type, or every
    /// class when no box is checked.
    /// </summary>
    public void RefreshFilteredClasses()
    {
        var baseClasses = PickerDataService.Classes.ToList();
        var filtered = new List<string>();

        foreach (var c in baseClasses)
        {
            // Null or empty entries are kept under every filter, so a blank choice stays in the
            // list.
            if (string.IsNullOrEmpty(c))
            {
                filtered.Add(c);
                continue;
            }

            var up = c.ToUpperInvariant();
            bool include = false;

            // Names are compared uppercased: "Senior 2" becomes "SENIOR 2" and passes when
            // Secondary is checked, while Kindergarten needs an exact BABY, MIDDLE or TOP. Any
            // single match is enough to set include.
            if (IsNurserySelected && up == "NURSERY") include = true;
            else if (IsKindergartenSelected && (up == "BABY" || up == "MIDDLE" || up == "TOP")) include = true;
            else if (IsPrimarySelected && up.StartsWith("PRIMARY")) include = true;
            else if (IsSecondarySelected && up.StartsWith("SENIOR")) include = true;
            else if (IsTertiarySelected && up == "TERTIARY") include = true;

            // If nothing is selected, show all classes as a fallback
            if (!IsNurserySelected && !IsKindergartenSelected && !IsPrimarySelected && !IsSecondarySelected && !IsTertiarySelected && !IsUniversitySelected)
            {
                include = true;
            }

            if (include)
            {
                filtered.Add(c);
            }
        }

        // filtered is also kept as a List so the Contains check below can run against it.
        FilteredClasses = new ObservableCollection<string>(filtered);

        // Reset selected class if no longer in the filtered list
        if (!string.IsNullOrEmpty(SelectedClass) && !filtered.Contains(SelectedClass))
        {
            // The class is replaced by the first non-blank entry: with ["", "Senior 1"] it becomes
            // "Senior 1", and with only blank entries it becomes "". An already empty
            // SelectedClass is left alone.
            SelectedClass =
                filtered.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x))
                ?? "";
        }
    }

    public async Task LoadSubjectsAsync()
    {
        try
        {
            IsLoading = true;
            // Blank pickers fall back to PickerDataService defaults, and the resolved values are
            // written back so the pickers show what was actually loaded.
            var year = string.IsNullOrWhiteSpace(SelectedYear)
                ? PickerDataService.DefaultYear
                : SelectedYear;
            var term = string.IsNullOrWhiteSpace(SelectedTerm)
                ? PickerDataService.DefaultTerm
                : SelectedTerm;
            var className = string.IsNullOrWhiteSpace(SelectedClass)
                ? PickerDataService.DefaultClass
                : SelectedClass;

            SelectedYear = year;
            SelectedTerm = term;
            SelectedClass = className;

            // This only happens when a default is blank too. Subjects and the recorded load keys
            // stay as they were, and finally still clears IsLoading.
            if (string.IsNullOrWhiteSpace(year) ||
                string.IsNullOrWhiteSpace(term) ||
                string.IsNullOrWhiteSpace(className))
            {
                MessageBox.Show("Please select Year, Term and Class.", "Validation", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // These are recorded before the API calls. If a call throws, they already name the new
            // selection while the catch empties Subjects.
            _loadedYear = year;
            _loadedTerm = term;
            _loadedClass = className;

            // The API receives lowercased keys built with the current culture, while the DTOs
            // below keep the display casing.
            var apiYear = year.ToLower();
            var apiTerm = term.ToLower();
            var apiClass = className.ToLower();

            // Load existing class subjects and all subjects
            var existing = await _optionalSubjectsApi.GetClassSubjectsAsync(apiYear, apiTerm, apiClass);
            var allSubjects = await _optionalSubjectsApi.GetAllSubjectsAsync();

            // The list is cleared only after both awaits, so the previous subjects stay visible
            // while the requests are in flight.
            Subjects.Clear();
            // With no subject catalogue, each saved row is shown as offered, so saved data still
            // appears.
            if (allSubjects == null || !allSubjects.Any())
            {
                // No subjects in DB yet. Show the saved config anyway so already-saved data is visible.
                foreach (var s in existing ?? new List<ClassSubjectDTO>())
                {
                    Subjects.Add(new ClassSubjectWithOfferDTO
                    {
                        AcademicYear = year, Term = term, Class = className,
                        SubjectCode = s.SubjectCode, SubjectName = s.SubjectName,
                        IsOffered = true,
                        IsCompulsory = s.IsCompulsory,
                        MaxStudents = s.MaxStudents
                    });
                }
                return;
            }

            // Grouping keeps the first saved row for each SubjectCode: two saved "MTH" rows give
            // one entry, where a plain ToDictionary would throw on the duplicate key.
            var existingDict = existing?.GroupBy(x => x.SubjectCode).ToDictionary(g => g.Key, g => g.First())
                               ?? new Dictionary<string, ClassSubjectDTO>();

            foreach (var s in allSubjects)
            {
                // Admin sees all subjects. They toggle IsOffered if they want this subject for this class.
                existingDict.TryGetValue(s.SubjectCode, out var existingItem);

                // A subject counts as offered only when its code appears in the saved
                // configuration. Saved rows whose code is not in the catalogue do not appear in
                // this branch.
                Subjects.Add(new ClassSubjectWithOfferDTO
                {
                    AcademicYear = year,
                    Term = term,
                    Class = className,
                    SubjectCode = s.SubjectCode,
                    SubjectName = s.SubjectName,
                    IsOffered = existingItem != null,
                    IsCompulsory = existingItem?.IsCompulsory ?? false,
                    MaxStudents = existingItem?.MaxStudents
                });
            }
        }
        catch (Exception ex)
        {
            // After a failure the list is emptied so that partial results are not shown.
            MessageBox.Show("Error loading subjects: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            Subjects.Clear();
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Only rows with IsOffered set are sent. An empty set asks for confirmation first, because
    /// saving it clears the class configuration, and declining returns false without calling the
    /// API.
    /// </summary>
    public async Task<bool> SaveCurrentConfigurationAsync()
    {
        var toSave = Subjects.Where(s => s.IsOffered).ToList();
        if (toSave.Count == 0 && MessageBox.Show("No subjects are currently offered. Saving will clear class subject configuration. Continue?",
                "Confirm Clear Configuration", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
        {
            return false;
        }

        // Each key is chosen in order: the recorded load value, then a non-blank picker value,
        // then the PickerDataService default. After a successful load, changing the pickers does
        // not change where the save goes.
        var year = !string.IsNullOrWhiteSpace(_loadedYear) ? _loadedYear : string.IsNullOrWhiteSpace(SelectedYear) ? PickerDataService.DefaultYear : SelectedYear;
        var term = !string.IsNullOrWhiteSpace(_loadedTerm) ? _loadedTerm : string.IsNullOrWhiteSpace(SelectedTerm) ? PickerDataService.DefaultTerm : SelectedTerm;
        var className = !string.IsNullOrWhiteSpace(_loadedClass) ? _loadedClass : string.IsNullOrWhiteSpace(SelectedClass) ? PickerDataService.DefaultClass : SelectedClass;

        var config = new ClassSubjectConfigDTO
        {
            AcademicYear = year,
            Term = term,
            Class = className,
            Stream = string.IsNullOrWhiteSpace(SelectedStream) ? null : SelectedStream,
            Subjects = toSave.Select(s => new SubjectConfigItem
            {
                SubjectCode = s.SubjectCode,
                SubjectName = s.SubjectName,
                IsCompulsory = s.IsCompulsory,
                MaxStudents = s.MaxStudents
            }).ToList()
        };

        // The API's boolean result is returned as is, and exceptions propagate to the caller.
        return await _optionalSubjectsApi.ConfigureClassSubjectsAsync(config);
    }

    /// <summary>
    /// Copies the currently offered subjects to another year, term and class exactly as given, with
    /// no defaults and no stream. An empty set needs the same confirmation as a normal save.
    /// </summary>
    public async Task<bool> SaveConfigurationToTargetAsync(string targetAcademicYear, string targetTerm, string targetClassName)
    {
        var toSave = Subjects.Where(s => s.IsOffered).ToList();
        if (toSave.Count == 0 && MessageBox.Show("No subjects are currently offered. Saving will clear the target term configuration. Continue?",
                "Confirm Clear Configuration", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
        {
            return false;
        }

        var config = new ClassSubjectConfigDTO
        {
            AcademicYear = targetAcademicYear,
            Term = targetTerm,
            Class = targetClassName,
            Subjects = toSave.Select(s => new SubjectConfigItem
            {
                SubjectCode = s.SubjectCode,
                SubjectName = s.SubjectName,
                IsCompulsory = s.IsCompulsory,
                MaxStudents = s.MaxStudents
            }).ToList()
        };

        return await _optionalSubjectsApi.ConfigureClassSubjectsAsync(config);
    }

    private async Task SaveAsync()
    {
        try
        {
            IsLoading = true;
            // A false result, whether the API reported failure or the user declined the empty-save
            // prompt, shows the failure message.
            if (await SaveCurrentConfigurationAsync())
            {
                MessageBox.Show("Subjects configured successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show("Failed to save subjects.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error saving subjects: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            // finally resets IsLoading even when the save throws.
            IsLoading = false;
        }
    }

    private void Cancel()
    {
    }
}
