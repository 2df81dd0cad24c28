/*
 * Backs a WPF screen where optional subjects are configured for a class and chosen for each
 * student. The year, term, class and stream selections are passed to the API client, and changing
 * any of them empties the loaded students, class subjects and available subjects. Data comes back
 * only when LoadCommand or RefreshCommand runs LoadDataAsync. Selecting a student fetches that
 * student's available subjects into a master list, and the category and subject-text filters build
 * the visible list from it. School-level flags narrow the class picker, and results and caught
 * errors are reported through StatusMessage.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ObvoTix.DTOs.Assessment;
using ObvoTix.Services;

namespace ObvoTix.ViewModels.Assessment
{
    /// <summary>
    /// Raises PropertyChanged from each bindable setter so WPF bindings refresh; most setters also
    /// cascade into filter or load logic.
    /// </summary>
    public class OptionalSubjectsViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        private bool _isLoading;
        private StudentEnrollmentDTO? _selectedStudent;
        private bool _isNurserySelected;
        private bool _isKindergartenSelected;
        private bool _isPrimarySelected;
        private bool _isTertiarySelected;
        private bool _isUniversitySelected;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Setters replace the whole collection rather than editing it, so bindings see a new
        /// instance on every reload.
        /// </summary>
        public ObservableCollection<StudentEnrollmentDTO> Students
        {
            get => _students;
            set { _students = value; OnPropertyChanged(nameof(Students)); }
        }

        public ObservableCollection<ClassSubjectDTO> ClassSubjects
        {
            get => _classSubjects;
            set { _classSubjects = value; OnPropertyChanged(nameof(ClassSubjects)); }
        }

        public ObservableCollection<AvailableOptionalSubjectDTO> AvailableSubjects
        {
            get => _availableSubjects;
            set { _availableSubjects = value; OnPropertyChanged(nameof(AvailableSubjects)); }
        }

        /// <summary>
        /// Empties both the master list and the visible list and sets a status message, which
        /// callers often overwrite straight after.
        /// </summary>
        private void ClearAvailableSubjects()
        {
            _allAvailableSubjects.Clear();
            AvailableSubjects = new ObservableCollection<AvailableOptionalSubjectDTO>();
            StatusMessage = "Available subjects cleared for the current filter selection.";
        }

        public string StatusMessage
        {
            get => _statusMessage;
            set { _statusMessage = value; OnPropertyChanged(nameof(StatusMessage)); }
        }

        /// <summary>
        /// A separate instance per view model; it supplies the default year and term and the class
        /// and subject lists for the pickers.
        /// </summary>
        public ObvoTix.Services.PickerDataService PickerDataService { get; } = new ObvoTix.Services.PickerDataService();

        private readonly OptionalSubjectsApiClient _api = OptionalSubjectsApiClient.CreateDefault();
        /// <summary>
        /// Master list of every optional subject returned for the selected student; the category
        /// and subject filters never remove items from it.
        /// </summary>
        private readonly ObservableCollection<AvailableOptionalSubjectDTO> _allAvailableSubjects = new();
        /// <summary>
        /// While true, HandleFilterChanged does nothing, so the constructor can set default filters
        /// without clearing data or changing the status message.
        /// </summary>
        private bool _isInitializing = true;
        private ObservableCollection<StudentEnrollmentDTO> _students = new();
        private ObservableCollection<ClassSubjectDTO> _classSubjects = new();
        private ObservableCollection<AvailableOptionalSubjectDTO> _availableSubjects = new();
        private string _statusMessage = "Ready";
        private string _selectedYear = "";
        private string _selectedTerm = "";
        private string _selectedClass = "";
        private string _selectedStream = "";
        private string _selectedCategory = "";
        private string _selectedSubject = "";
        private ObservableCollection<string> _filteredSubjects = new();
        /// <summary>
        /// Secondary starts selected, so on first use the class picker lists classes beginning with
        /// "SENIOR", plus any blank entries.
        /// </summary>
        private bool _isSecondarySelected = true;
        private ObservableCollection<string> _filteredClasses = new();

        public bool IsLoading
        {
            get => _isLoading;
            set { _isLoading = value; OnPropertyChanged(nameof(IsLoading)); }
        }

        public string SelectedYear
        {
            get => _selectedYear;
            set
            {
                // Filter setters return early on an unchanged value, so reassigning the same year,
                // term, class or stream does not clear loaded data.
                if (_selectedYear == value) return;
                _selectedYear = value;
                OnPropertyChanged(nameof(SelectedYear));
                HandleFilterChanged();
            }
        }

        public string SelectedTerm
        {
            get => _selectedTerm;
            set
            {
                if (_selectedTerm == value) return;
                _selectedTerm = value;
                OnPropertyChanged(nameof(SelectedTerm));
                HandleFilterChanged();
            }
        }

        public string SelectedClass
        {
            get => _selectedClass;
            set
            {
                if (_selectedClass == value) return;
                _selectedClass = value;
                OnPropertyChanged(nameof(SelectedClass));
                HandleFilterChanged();
            }
        }

        public string SelectedStream
        {
            get => _selectedStream;
            set
            {
                if (_selectedStream == value) return;
                _selectedStream = value;
                OnPropertyChanged(nameof(SelectedStream));
                HandleFilterChanged();
            }
        }

        public StudentEnrollmentDTO? SelectedStudent
        {
            get => _selectedStudent;
            set
            {
                // There is no equality check here: any non-null assignment, even of the same
                // student, starts a new fetch of available subjects. The command's task is not
                // awaited.
                _selectedStudent = value;
                OnPropertyChanged(nameof(SelectedStudent));
                if (value != null)
                {
                    LoadAvailableSubjectsCommand.Execute(null);
                }
            }
        }

        public string SelectedCategory
        {
            get => _selectedCategory;
            set
            {
                // A new category first rebuilds the subject picker, which may clear
                // SelectedSubject, and then refilters the visible available subjects.
                if (_selectedCategory == value) return;
                _selectedCategory = value;
                OnPropertyChanged(nameof(SelectedCategory));
                UpdateFilteredSubjects();
                ApplyAvailableSubjectFilters();
            }
        }

        public string SelectedSubject
        {
            get => _selectedSubject;
            set
            {
                if (_selectedSubject == value) return;
                _selectedSubject = value;
                OnPropertyChanged(nameof(SelectedSubject));
                ApplyAvailableSubjectFilters();
            }
        }

        public ObservableCollection<string> FilteredSubjects
        {
            get => _filteredSubjects;
            set { _filteredSubjects = value; OnPropertyChanged(nameof(FilteredSubjects)); }
        }

        /// <summary>
        /// The level flags have no equality check; each assignment rebuilds FilteredClasses and may
        /// replace SelectedClass, which in turn clears loaded data once initialization is over.
        /// </summary>
        public bool IsNurserySelected
        {
            get => _isNurserySelected;
            set { _isNurserySelected = value; OnPropertyChanged(nameof(IsNurserySelected)); RefreshFilteredClasses(); }
        }
        public bool IsKindergartenSelected
        {
            get => _isKindergartenSelected;
            set { _isKindergartenSelected = value; OnPropertyChanged(nameof(IsKindergartenSelected)); RefreshFilteredClasses(); }
        }
        public bool IsPrimarySelected
        {
            get => _isPrimarySelected;
            set { _isPrimarySelected = value; OnPropertyChanged(nameof(IsPrimarySelected)); RefreshFilteredClasses(); }
        }
        public bool IsSecondarySelected
        {
            get => _isSecondarySelected;
            set { _isSecondarySelected = value; OnPropertyChanged(nameof(IsSecondarySelected)); RefreshFilteredClasses(); }
        }
        public bool IsTertiarySelected
        {
            get => _isTertiarySelected;
            set { _isTertiarySelected = value; OnPropertyChanged(nameof(IsTertiarySelected)); RefreshFilteredClasses(); }
        }
        public bool IsUniversitySelected
        {
            get => _isUniversitySelected;
            set { _isUniversitySelected = value; OnPropertyChanged(nameof(IsUniversitySelected)); RefreshFilteredClasses(); }
        }

        public ObservableCollection<string> FilteredClasses
        {
            get => _filteredClasses;
            set { _filteredClasses = value; OnPropertyChanged(nameof(FilteredClasses)); }
        }

        public System.Windows.Input.ICommand LoadCommand { get; }
        public System.Windows.Input.ICommand LoadClassSubjectsCommand { get; }
        public System.Windows.Input.ICommand LoadAvailableSubjectsCommand { get; }
        public System.Windows.Input.ICommand SaveStudentSubjectsCommand { get; }
        public System.Windows.Input.ICommand BulkSaveStudentSubjectsCommand { get; }
        public System.Windows.Input.ICommand BulkEnrollCommand { get; }
        public System.Windows.Input.ICommand RefreshCommand { get; }
        public System.Windows.Input.ICommand SaveClassSubjectsCommand { get; }

        public OptionalSubjectsViewModel()
        {
            // These assignments go through the setters, but HandleFilterChanged ignores them
            // because _isInitializing is still true.
            SelectedYear = PickerDataService.DefaultYear;
            SelectedTerm = PickerDataService.DefaultTerm;
            SelectedClass = string.Empty;
            // Builds the class list from the default flags; at this point SelectedClass is blank,
            // so the first non-blank class is selected.
            RefreshFilteredClasses();
            SelectedClass = string.Empty;

            LoadCommand = new RelayCommand(async () => await LoadDataAsync());
            LoadClassSubjectsCommand = new RelayCommand(async () => await LoadClassSubjectsAsync());
            LoadAvailableSubjectsCommand = new RelayCommand(async () => await LoadAvailableSubjectsForStudent());
            SaveStudentSubjectsCommand = new RelayCommand(async () => await SaveStudentSubjectsAsync());
            BulkSaveStudentSubjectsCommand = new RelayCommand(async () => await BulkSaveStudentSubjectsAsync());
            BulkEnrollCommand = new RelayCommand(async () => await BulkEnrollAsync());
            RefreshCommand = new RelayCommand(async () => await LoadDataAsync());
            SaveClassSubjectsCommand = new RelayCommand(async () => await SaveClassSubjectsAsync());
            // From here on, filter changes clear loaded data and update the status message.
            _isInitializing = false;

            // Initialize commands
            SaveStudentSubjectsCommand = new RelayCommand(async () => await SaveStudentSubjectsAsync());
            BulkSaveStudentSubjectsCommand = new RelayCommand(async () => await BulkSaveStudentSubjectsAsync());
            BulkEnrollCommand = new RelayCommand(async () => await BulkEnrollAsync());
            RefreshCommand = new RelayCommand(async () => await LoadDataAsync());
            SaveClassSubjectsCommand = new RelayCommand(async () => await SaveClassSubjectsAsync());
        }

        public async Task LoadDataAsync()
        {
            try
            {
                // IsLoading is reset in finally, so a failed load does not leave the screen busy.
                IsLoading = true;
                StatusMessage = "Loading optional subjects entry...";

                var loadedStudents = await _api.LoadOptionalSubjectsEntryAsync(SelectedYear, SelectedTerm, SelectedClass);
                Students = new ObservableCollection<StudentEnrollmentDTO>(loadedStudents);
                // Class subjects must be loaded before the mapping below, which converts subject
                // names to codes using them.
                await LoadClassSubjectsAsync();

                if (ClassSubjects.Any())
                {
                    // Maps case-insensitively from name to code. For example, with a class subject
                    // named "Physics" and coded "PHY", a student list of "physics, Art" becomes
                    // "PHY,Art", because names with no match are kept as they are. Two class
                    // subjects whose names differ only by case make ToDictionary throw, and that
                    // ends up in the catch below.
                    var nameToCode = ClassSubjects.ToDictionary(s => s.SubjectName, s => s.SubjectCode, StringComparer.OrdinalIgnoreCase);
                    foreach (var student in Students)
                    {
                        var codes = student.SelectedOptionalSubjectsList.Select(name => nameToCode.TryGetValue(name, out var code) ? code : name);
                        student.SelectedOptionalSubjects = string.Join(",", codes);
                        var compCodes = student.CompulsorySubjectsList.Select(name => nameToCode.TryGetValue(name, out var code) ? code : name);
                        student.CompulsorySubjects = string.Join(",", compCodes);
                    }
                }
                // LoadClassSubjectsAsync handles its own errors, so any error message it set is
                // replaced here by the student count.
                StatusMessage = $"Loaded {Students.Count} students.";

                if (ClassSubjects == null || ClassSubjects.Count == 0)
                {
                    AvailableSubjects = new ObservableCollection<AvailableOptionalSubjectDTO>();
                    StatusMessage = "No class subjects configured for the selected filters.";
                }
            }
            catch (Exception ex)
            {
                StatusMessage = "Error: " + ex.Message;
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Leaves ClassSubjects unchanged when the API call throws; only the status message records
        /// the failure.
        /// </summary>
        private async Task LoadClassSubjectsAsync()
        {
            try
            {
                var configuredSubjects = await _api.GetClassSubjectsAsync(SelectedYear, SelectedTerm, SelectedClass);
                ClassSubjects = new ObservableCollection<ClassSubjectDTO>(configuredSubjects);

                if (ClassSubjects.Count == 0)
                {
                    ClearAvailableSubjects();
                }
            }
            catch (Exception ex)
            {
                StatusMessage = "Error loading class subjects: " + ex.Message;
            }
        }

        private async Task LoadAvailableSubjectsForStudent()
        {
            if (SelectedStudent == null)
            {
                ClearAvailableSubjects();
                return;
            }

            // Available subjects are fetched only when the class has configured subjects, which
            // keeps the student list and the class configuration in step.
            if (ClassSubjects == null || ClassSubjects.Count == 0)
            {
                ClearAvailableSubjects();
                StatusMessage = "No class subjects configured for the selected filters.";
                return;
            }

            try
            {
                StatusMessage = "Loading subjects for " + SelectedStudent.FirstName + "...";

                // Passes the current class, year, term and stream with the student's term id, so
                // the result depends on the filters in effect when the student is selected.
                var available = await _api.GetAvailableOptionalSubjectsAsync(
                    SelectedStudent.StudentTermId,
                    SelectedClass,
                    SelectedYear,
                    SelectedTerm,
                    SelectedStream);

                // The master list is refilled in place because the field is readonly; the visible
                // AvailableSubjects is then rebuilt from it.
                _allAvailableSubjects.Clear();
                foreach (var subject in available)
                {
                    _allAvailableSubjects.Add(subject);
                }

                ApplyAvailableSubjectFilters();
                // Reports the size of the master list, which can be larger than the number of rows
                // shown when filters are active.
                StatusMessage = $"Loaded {_allAvailableSubjects.Count} available subjects";
            }
            catch (Exception ex)
            {
                StatusMessage = "Error loading available subjects: " + ex.Message;
            }
        }

        private async Task SaveClassSubjectsAsync()
        {
            try
            {
                // Only subjects whose SubjectType is exactly "Optional" are sent; the comparison
                // is case-sensitive, and other subjects are left out of the request.
                var configItems = ClassSubjects
                    .Where(s => s.SubjectType == "Optional")
                    .Select(s => new SubjectConfigItem
                    {
                        SubjectCode = s.SubjectCode,
                        IsCompulsory = s.IsCompulsory,
                        MaxStudents = s.MaxStudents
                    }).ToList();

                var dto = new ClassSubjectConfigDTO
                {
                    AcademicYear = SelectedYear,
                    Term = SelectedTerm,
                    Class = SelectedClass,
                    Stream = string.IsNullOrEmpty(SelectedStream) ? null : SelectedStream,
                    Subjects = configItems
                };

                if (await _api.ConfigureClassSubjectsAsync(dto))
                {
                    StatusMessage = $"Saved {configItems.Count} class subjects";
                    // Reloads from the API after a successful save, so the grid shows the stored
                    // configuration.
                    await LoadClassSubjectsAsync();
                }
                else
                {
                    StatusMessage = "Failed to save class subjects";
                }
            }
            catch (Exception ex)
            {
                StatusMessage = "Error saving class subjects: " + ex.Message;
            }
        }

        /// <summary>
        /// Builds the request from the full available-subject list, so a selected subject hidden
        /// by the current category or text filter is still included.
        /// </summary>
        private async Task SaveStudentSubjectsAsync()
        {
            if (SelectedStudent == null)
            {
                StatusMessage = "Please select a student first";
                return;
            }

            try
            {
                IsLoading = true;
                // Reads the master list rather than AvailableSubjects (see summary above).
                var selectedSubjects = _allAvailableSubjects.Where(x => x.IsSelected).ToList();

                var request = new StudentOptionalSubjectsRequestDTO
                {
                    StudentTermId = SelectedStudent.StudentTermId,
                    SubjectCodes = selectedSubjects.Select(x => x.SubjectCode).ToList()
                };

                var success = await _api.SaveStudentOptionalSubjectsAsync(request);

                if (success)
                {
                    StatusMessage = $"Successfully saved {selectedSubjects.Count} subjects for {SelectedStudent.FirstName} {SelectedStudent.LastName}";
                    // The reload replaces Students and writes its own status message, so the
                    // success message is replaced once the reload finishes. LoadDataAsync also
                    // sets IsLoading to false before this method's finally runs.
                    await LoadDataAsync();
                }
                else
                {
                    StatusMessage = "Failed to save subjects. Please try again.";
                }
            }
            catch (Exception ex)
            {
                StatusMessage = $"Error: {ex.Message}";
                MessageBox.Show($"Failed to save subjects: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                IsLoading = false;
            }
        }

        private async Task BulkEnrollAsync()
        {
            StatusMessage = "Bulk enrollment feature coming soon";
        }

        private async Task BulkSaveStudentSubjectsAsync()
        {
            try
            {
                // Only rows flagged IsModified decide whether a save happens and feed the counts
                // in the messages.
                var modifiedStudents = Students?.Where(s => s.IsModified).ToList();
                if (modifiedStudents == null || modifiedStudents.Count == 0)
                {
                    StatusMessage = "No modified records to save";
                    return;
                }

                IsLoading = true;
                StatusMessage = $"Saving {modifiedStudents.Count} student records...";

                // Sends every loaded student, not only the modified ones, with the current year,
                // term, class and stream.
                var success = await _api.BulkSaveModifiedStudentsAsync(SelectedYear, SelectedTerm, SelectedClass, SelectedStream, Students!.ToList());

                if (success)
                {
                    // Clears the change tracking on each row before the reload, which replaces the
                    // collection anyway.
                    foreach (var student in Students!)
                    {
                        student.IsModified = false;
                        student.OriginalSubjects = null;
                    }
                    StatusMessage = $"Successfully saved {modifiedStudents.Count} student records";
                    await LoadDataAsync();
                }
                else
                {
                    StatusMessage = "Failed to save records";
                }
            }
            catch (Exception ex)
            {
                StatusMessage = $"Error: {ex.Message}";
                MessageBox.Show($"Failed to save: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Rebuilds the class picker from the level flags. If the current class is blank or no
        /// longer listed, the first non-blank class is selected, or an empty string if none is
        /// listed. Example: with only Primary selected and classes "", "Primary One" and "Senior
        /// One", the list becomes "" and "Primary One", and "Primary One" is selected.
        /// </summary>
        private void RefreshFilteredClasses()
        {
            FilteredClasses = new ObservableCollection<string>(GetFilteredClasses());
            if (string.IsNullOrWhiteSpace(SelectedClass) || !FilteredClasses.Contains(SelectedClass))
            {
                SelectedClass = FilteredClasses.FirstOrDefault(c => !string.IsNullOrWhiteSpace(c)) ?? string.Empty;
            }
        }

        private void HandleFilterChanged()
        {
            if (_isInitializing)
                return;

            // Every real filter change discards students, class subjects, the selected student and
            // available subjects. Nothing is reloaded here.
            ClearSelectedFilterData();

            // When all three filters are set, the message from ClearSelectedFilterData remains and
            // the user still has to run the Load command.
            if (string.IsNullOrWhiteSpace(SelectedYear) || string.IsNullOrWhiteSpace(SelectedTerm) || string.IsNullOrWhiteSpace(SelectedClass))
            {
                StatusMessage = "Select Year, Term and Class, then click Load.";
                return;
            }
        }

        private void ClearSelectedFilterData()
        {
            Students = new ObservableCollection<StudentEnrollmentDTO>();
            ClassSubjects = new ObservableCollection<ClassSubjectDTO>();
            // Assigning null does not trigger the setter's fetch, which runs only for a non-null
            // student.
            SelectedStudent = null;
            ClearAvailableSubjects();
            StatusMessage = "Filter changed. Loading matching optional subject configuration...";
        }

        /// <summary>
        /// Both filters are combined with AND. The category is tested against both the subject name
        /// and the subject code, and the subject text is a case-insensitive substring match on
        /// either. Example: with category "Sciences" and text "chem", "Chemistry" is kept and
        /// "Physics" is dropped.
        /// </summary>
        private void ApplyAvailableSubjectFilters()
        {
            if (_allAvailableSubjects == null || _allAvailableSubjects.Count == 0)
            {
                AvailableSubjects = new ObservableCollection<AvailableOptionalSubjectDTO>();
                return;
            }

            IEnumerable<AvailableOptionalSubjectDTO> filtered = _allAvailableSubjects;

            if (!string.IsNullOrWhiteSpace(SelectedCategory))
            {
                filtered = filtered.Where(subject => IsSubjectInCategory(subject.SubjectName, SelectedCategory) || IsSubjectInCategory(subject.SubjectCode, SelectedCategory));
            }

            if (!string.IsNullOrWhiteSpace(SelectedSubject))
            {
                filtered = filtered.Where(subject => subject.SubjectName.Contains(SelectedSubject, StringComparison.OrdinalIgnoreCase) ||
                                                     subject.SubjectCode.Contains(SelectedSubject, StringComparison.OrdinalIgnoreCase));
            }

            AvailableSubjects = new ObservableCollection<AvailableOptionalSubjectDTO>(filtered);
        }

        /// <summary>
        /// Keeps SelectedSubject consistent with the picker by clearing it when the new category no
        /// longer offers it.
        /// </summary>
        private void UpdateFilteredSubjects()
        {
            FilteredSubjects = new ObservableCollection<string>(GetFilteredSubjects());
            if (!string.IsNullOrWhiteSpace(SelectedSubject) && !FilteredSubjects.Contains(SelectedSubject))
            {
                SelectedSubject = string.Empty;
            }
        }

        public IEnumerable<string> GetFilteredSubjects()
        {
            // Blank entries are dropped before filtering, so they never appear in the subject
            // picker.
            var subjects = PickerDataService.Subjects.Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
            if (string.IsNullOrWhiteSpace(SelectedCategory))
            {
                return subjects;
            }

            return subjects.Where(subject => IsSubjectInCategory(subject, SelectedCategory));
        }

        /// <summary>
        /// Matching is by upper-cased substring after trimming, so "Fine Art" falls under ARTS
        /// through "ART", and "Biology" falls under SCIENCES through "BIO". A blank subject, a
        /// blank category or a category other than ARTS or SCIENCES always matches.
        /// </summary>
        private bool IsSubjectInCategory(string subject, string category)
        {
            if (string.IsNullOrWhiteSpace(subject) || string.IsNullOrWhiteSpace(category))
                return true;

            subject = subject.Trim().ToUpperInvariant();
            category = category.Trim().ToUpperInvariant();

            return category switch
            {
                "ARTS" => subject.Contains("ART") || subject.Contains("LITERATURE") || subject.Contains("CRE") || subject.Contains("IRE") || subject.Contains("KISWAHILI") || subject.Contains("LUGANDA") || subject.Contains("GENERAL PAPER"),
                "SCIENCES" => subject.Contains("MATH") || subject.Contains("PHYSICS") || subject.Contains("CHEM") || subject.Contains("BIO") || subject.Contains("ICT") || subject.Contains("AGRICULTURE") || subject.Contains("GEOGRAPHY") || subject.Contains("HISTORY") || subject.Contains("ECON"),
                _ => true
            };
        }

        /// <summary>
        /// Blank class entries are always kept. A class is included when any selected level matches
        /// it: exact names for Nursery, Baby, Middle, Top and Tertiary, and the "PRIMARY" and
        /// "SENIOR" prefixes, all compared in upper case.
        /// </summary>
        public IEnumerable<string> GetFilteredClasses()
        {
            var allClasses = PickerDataService.Classes;
            var filtered = new List<string>();
            foreach (var c in allClasses)
            {
                if (string.IsNullOrWhiteSpace(c))
                {
                    filtered.Add(c);
                    continue;
                }
                var upper = c.ToUpperInvariant();
                bool match = false;
                if (IsNurserySelected)
                {
                    if (upper == "NURSERY") match = true;
                }
                if (IsKindergartenSelected)
                {
                    if (upper == "BABY" || upper == "MIDDLE" || upper == "TOP") match = true;
                }
                if (IsPrimarySelected)
                {
                    if (upper.StartsWith("PRIMARY")) match = true;
                }
                if (IsSecondarySelected)
                {
                    if (upper.StartsWith("SENIOR")) match = true;
                }
                if (IsTertiarySelected)
                {
                    if (upper == "TERTIARY") match = true;
                }
                // This show-all check and the matching above use only these five flags;
                // IsUniversitySelected is not consulted. So with University alone selected, every
                // class is listed.
                if (!IsNurserySelected && !IsKindergartenSelected && !IsPrimarySelected && !IsSecondarySelected && !IsTertiarySelected)
                {
                    // If nothing selected, show all
                    match = true;
                }
                if (match) filtered.Add(c);
            }
            return filtered;
        }
    }
}
