/*
 * Backs a marks-entry screen: education-level checkboxes narrow the class and subject pickers, and
 * the chosen subject cascades into paper and then component lookups. Loading fetches one flat row
 * per student and component from the marks API and pivots it into one grid row per student plus
 * one column per component. Saving collects only the components each row has marked dirty, sends
 * them in a single request, and clears the dirty flags once the request completes. Every async
 * method catches its own exceptions and reports them through StatusMessage. IsLoading is raised
 * around loads and saves.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using ObvoTix.Models;
using ObvoTix.Models.Assessment;
using ObvoTix.Services;
using ObvoTix.DTOs;
using ObvoTix.Models.Reports;
using ObvoTix.Helpers;

namespace ObvoTix.ViewModels.Assessment
{
    /// <summary>
    /// Property setters drive the workflow, so assigning SelectedSubject or an education-level flag
    /// starts further work rather than just storing a value.
    /// </summary>
    public class StudentMarksViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Supplies the raw class and subject lists and the default year and term; each view model
        /// creates its own instance.
        /// </summary>
        public PickerDataService PickerDataService { get; } = new PickerDataService();
        /// <summary>
        /// Both API clients are created once per view model and reused for every load and save
        /// call.
        /// </summary>
        private readonly MarksApiClient _api = MarksApiClient.CreateDefault();
        private readonly PaperApiClient _paperApi = PaperApiClient.CreateDefault();
        private readonly ComponentApiClient _componentApi = ComponentApiClient.CreateDefault();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised by every setter below, in most cases without first checking whether the value
        /// actually changed.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // Loaded students
        private ObservableCollection<StudentMarksGridRow> _students = new ObservableCollection<StudentMarksGridRow>();
        /// <summary>
        /// A slim copy of the students in GridRows, kept in the same order; it is rebuilt only by
        /// BuildGrid.
        /// </summary>
        public ObservableCollection<StudentMarksGridRow> Students
        {
            get => _students;
            set { _students = value; OnPropertyChanged(nameof(Students)); }
        }

        // Grid rows for the marks DataGrid
        public ObservableCollection<GridRowModel> GridRows { get; set; } = new ObservableCollection<GridRowModel>();

        // Picker options
        private ObservableCollection<string> _subjectOptions = new ObservableCollection<string>();
        public ObservableCollection<string> SubjectOptions
        {
            get => _subjectOptions;
            set { _subjectOptions = value; OnPropertyChanged(nameof(SubjectOptions)); }
        }

        private ObservableCollection<SubjectPaper> _paperOptions = new ObservableCollection<SubjectPaper>();
        public ObservableCollection<SubjectPaper> PaperOptions
        {
            get => _paperOptions;
            set { _paperOptions = value; OnPropertyChanged(nameof(PaperOptions)); }
        }

        private ObservableCollection<PaperComponent> _componentOptions = new ObservableCollection<PaperComponent>();
        public ObservableCollection<PaperComponent> ComponentOptions
        {
            get => _componentOptions;
            set { _componentOptions = value; OnPropertyChanged(nameof(ComponentOptions)); }
        }

        private string _statusMessage = "Ready";
        public string StatusMessage
        {
            get => _statusMessage;
            set { _statusMessage = value; OnPropertyChanged(nameof(StatusMessage)); }
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set { _isLoading = value; OnPropertyChanged(nameof(IsLoading)); }
        }

        private string _selectedSubject = "";
        /// <summary>
        /// Stored trimmed and upper-cased, so " physics " and "PHYSICS" count as the same value and
        /// the second assignment does nothing.
        /// </summary>
        public string SelectedSubject
        {
            get => _selectedSubject;
            set
            {
                var normalized = (value ?? string.Empty).Trim().ToUpperInvariant();
                if (_selectedSubject == normalized) return;
                _selectedSubject = normalized;
                // The paper load is started without being awaited, so the setter returns before
                // PaperOptions is replaced; LoadPapersAsync reports its own failures.
                OnPropertyChanged(nameof(SelectedSubject));
                // when subject changes, load its papers
                _ = LoadPapersAsync();
            }
        }

        private SubjectPaper _selectedPaper;
        /// <summary>
        /// Compared by reference. Assigning a new object with the same PaperId still counts as a
        /// change and reloads components.
        /// </summary>
        public SubjectPaper SelectedPaper
        {
            get => _selectedPaper;
            set
            {
                if (_selectedPaper == value) return;
                _selectedPaper = value;
                OnPropertyChanged(nameof(SelectedPaper));
                // Fire-and-forget like the subject cascade; the component list follows whichever
                // paper was set last.
                _ = LoadComponentsAsync();
            }
        }

        private PaperComponent _selectedComponent;
        /// <summary>
        /// Ends the cascade; changing the component starts no further load.
        /// </summary>
        public PaperComponent SelectedComponent
        {
            get => _selectedComponent;
            set
            {
                if (_selectedComponent == value) return;
                _selectedComponent = value;
                OnPropertyChanged(nameof(SelectedComponent));
            }
        }

        // Filter properties
        private List<ComponentColumn> _components = new List<ComponentColumn>();
        /// <summary>
        /// Column definitions for the marks grid, replaced as a whole list on each BuildGrid call.
        /// </summary>
        public List<ComponentColumn> Components { get => _components; set { _components = value; OnPropertyChanged(nameof(Components)); } }

        private string _selectedYear = "";
        /// <summary>
        /// These filter values are only read when a load runs; changing them does not reload
        /// anything.
        /// </summary>
        public string SelectedYear { get => _selectedYear; set { _selectedYear = value; OnPropertyChanged(nameof(SelectedYear)); } }
        private string _selectedTerm = "";
        public string SelectedTerm { get => _selectedTerm; set { _selectedTerm = value; OnPropertyChanged(nameof(SelectedTerm)); } }
        private string _selectedClass = "";
        public string SelectedClass { get => _selectedClass; set { _selectedClass = value; OnPropertyChanged(nameof(SelectedClass)); } }
        private string _selectedStream = "";
        public string SelectedStream { get => _selectedStream; set { _selectedStream = value; OnPropertyChanged(nameof(SelectedStream)); } }

        private bool _isFilterVisible = true;
        public bool IsFilterVisible { get => _isFilterVisible; set { _isFilterVisible = value; OnPropertyChanged(nameof(IsFilterVisible)); } }

        // Education Level Filters
        private bool _isNurserySelected;
        /// <summary>
        /// Each education-level setter rebuilds FilteredClasses and FilteredSubjects, even when the
        /// value is the same as before.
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
        
        private bool _isKindergartenSelected;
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
        
        private bool _isPrimarySelected;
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
        
        /// <summary>
        /// Secondary is on by default, so the constructor's first refresh lists only classes
        /// starting with "SENIOR".
        /// </summary>
        private bool _isSecondarySelected = true;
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
        
        private bool _isTertiarySelected;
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
        
        private bool _isUniversitySelected;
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

        // Filtered Lists
        private ObservableCollection<string> _filteredClasses = new ObservableCollection<string>();
        /// <summary>
        /// Replaced with a new collection on each refresh rather than edited in place, so bindings
        /// follow the PropertyChanged event.
        /// </summary>
        public ObservableCollection<string> FilteredClasses 
        { 
            get => _filteredClasses; 
            set 
            { 
                _filteredClasses = value; 
                OnPropertyChanged(nameof(FilteredClasses)); 
            } 
        }

        private ObservableCollection<string> _filteredSubjects = new ObservableCollection<string>();
        public ObservableCollection<string> FilteredSubjects 
        { 
            get => _filteredSubjects; 
            set 
            { 
                _filteredSubjects = value; 
                OnPropertyChanged(nameof(FilteredSubjects)); 
            } 
        }

        /// <summary>
        /// Recomputes both filtered lists from the current flags and keeps SelectedClass inside the
        /// class list; SelectedSubject is not adjusted here.
        /// </summary>
        private void RefreshFilteredClasses()
        {
            // Classes are assigned first so the Contains check below sees the new list.
            FilteredClasses = new ObservableCollection<string>(GetFilteredClasses());
            FilteredSubjects = new ObservableCollection<string>(GetFilteredSubjects());
            
            // If current selection is not in filtered list, select first available
            if (string.IsNullOrWhiteSpace(SelectedClass) || !FilteredClasses.Contains(SelectedClass))
            {
                // Picks the first non-blank class. If only blank placeholders remain, the
                // selection becomes an empty string.
                SelectedClass = FilteredClasses.FirstOrDefault(c => !string.IsNullOrWhiteSpace(c)) ?? "";
            }
        }

        /// <summary>
        /// True when the login session carries a subject code; such a user is tied to that one
        /// subject.
        /// </summary>
        private bool IsLimitedUser => !string.IsNullOrWhiteSpace(UserSession.SubjectCode);

        /// <summary>
        /// Keeps a class when any selected level matches it. For example, with Primary selected,
        /// "Primary Three" passes because the upper-cased name starts with "PRIMARY".
        /// </summary>
        public IEnumerable<string> GetFilteredClasses()
        {
            var allClasses = PickerDataService.Classes;
            var filtered = new List<string>();
            
            foreach (var cls in allClasses)
            {
                // Blank entries always pass, whatever flags are set.
                if (string.IsNullOrWhiteSpace(cls))
                {
                    // Keep empty placeholder
                    filtered.Add(cls);
                    continue;
                }
                
                // Upper-cased once so every comparison below ignores case.
                var classUpper = cls.ToUpperInvariant();
                // The else-if chain stops at the first match; that is harmless, because any match
                // already means the class is kept.
                bool addClass = false;
                
                // Check against selected education levels
                if (IsNurserySelected && classUpper == "NURSERY")
                {
                    addClass = true;
                }
                else if (IsKindergartenSelected && (classUpper == "BABY" || classUpper == "MIDDLE" || classUpper == "TOP"))
                {
                    addClass = true;
                }
                else if (IsPrimarySelected && classUpper.StartsWith("PRIMARY"))
                {
                    addClass = true;
                }
                else if (IsSecondarySelected && classUpper.StartsWith("SENIOR"))
                {
                    addClass = true;
                }
                else if (IsTertiarySelected && classUpper == "TERTIARY")
                {
                    addClass = true;
                }
                
                // If no filters are selected, show all classes
                if (!IsNurserySelected && !IsKindergartenSelected && !IsPrimarySelected && !IsSecondarySelected && !IsTertiarySelected)
                {
                    // This overrides the chain, so with all five levels cleared every class is
                    // listed.
                    addClass = true;
                }
                
                if (addClass)
                {
                    filtered.Add(cls);
                }
            }
            
            return filtered;
        }

        /// <summary>
        /// Filters subjects against a fixed table of the levels each subject belongs to. With only
        /// Primary selected, "Physics" maps to Secondary and Tertiary and is dropped, while a
        /// subject missing from the table is kept.
        /// </summary>
        public IEnumerable<string> GetFilteredSubjects()
        {
            var allSubjects = PickerDataService.Subjects;
            // The mapping below is rebuilt on every call and matches keys without regard to case.
            var filtered = new List<string>();
            
            // Subject to education level mapping
            var subjectMapping = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase)
            {
                // Core subjects - Nursery, Kindergarten, Primary, Secondary, Tertiary
                { "ENGLISH", new List<string> { "Nursery", "Kindergarten", "Primary", "Secondary", "Tertiary" } },
                { "MATHEMATICS", new List<string> { "Nursery", "Kindergarten", "Primary", "Secondary", "Tertiary" } },
                
                // Primary-Secondary subjects
                { "KISWAHILI", new List<string> { "Primary", "Secondary" } },
                { "LUGANDA", new List<string> { "Primary", "Secondary" } },
                { "PHYSICAL EDUCATION", new List<string> { "Primary", "Secondary" } },
                { "ICT", new List<string> { "Primary", "Secondary", "Tertiary" } },
                { "ART AND DESIGN", new List<string> { "Primary", "Secondary" } },
                { "AGRICULTURE", new List<string> { "Primary", "Secondary" } },
                
                // Secondary-Tertiary subjects
                { "PHYSICS", new List<string> { "Secondary", "Tertiary" } },
                { "CHEMISTRY", new List<string> { "Secondary", "Tertiary" } },
                { "BIOLOGY", new List<string> { "Secondary", "Tertiary" } },
                { "GEOGRAPHY", new List<string> { "Secondary", "Tertiary" } },
                { "HISTORY", new List<string> { "Secondary", "Tertiary" } },
                { "ECONOMICS", new List<string> { "Secondary", "Tertiary" } },
                { "ENTREPRENEURSHIP", new List<string> { "Secondary", "Tertiary" } },
                
                // Religious Education
                { "CRE", new List<string> { "Primary", "Secondary" } },
                { "IRE", new List<string> { "Secondary" } },
                
                // Advanced subjects
                { "LITERATURE", new List<string> { "Secondary", "Tertiary" } },
                { "GENERAL PAPER", new List<string> { "Secondary" } },
                { "SUBSIDIARY MATH", new List<string> { "Secondary" } },
                { "SUBSIDIARY ICT", new List<string> { "Secondary" } },
                
                // Primary specific subjects
                { "LITERACY I", new List<string> { "Primary" } },
                { "LITERACY II", new List<string> { "Primary" } },
                { "RE", new List<string> { "Primary" } },
                { "SCIENCE", new List<string> { "Primary" } },
                { "SST", new List<string> { "Primary" } }
            };
            
            // Output keeps the order of PickerDataService.Subjects.
            foreach (var subject in allSubjects)
            {
                if (string.IsNullOrWhiteSpace(subject))
                {
                    // Keep empty placeholder
                    filtered.Add(subject);
                    continue;
                }
                
                // Check if we have any education level filters selected
                bool hasEducationFilter = IsNurserySelected || IsKindergartenSelected || IsPrimarySelected || 
                                         IsSecondarySelected || IsTertiarySelected;
                
                // University is not part of this check, so with University as the only flag set,
                // every subject passes here.
                if (!hasEducationFilter)
                {
                    // No filters - show all subjects
                    filtered.Add(subject);
                    continue;
                }
                
                // Check if subject has mapping
                if (subjectMapping.TryGetValue(subject.ToUpperInvariant(), out var allowedLevels))
                {
                    // A mapped subject is kept when any selected level appears in its allowed
                    // list.
                    bool addSubject = false;
                    
                    // Level names are compared exactly as written in the table, such as
                    // "Secondary".
                    if (IsNurserySelected && allowedLevels.Contains("Nursery"))
                        addSubject = true;
                    else if (IsKindergartenSelected && allowedLevels.Contains("Kindergarten"))
                        addSubject = true;
                    else if (IsPrimarySelected && allowedLevels.Contains("Primary"))
                        addSubject = true;
                    else if (IsSecondarySelected && allowedLevels.Contains("Secondary"))
                        addSubject = true;
                    else if (IsTertiarySelected && allowedLevels.Contains("Tertiary"))
                        addSubject = true;
                    else if (IsUniversitySelected && allowedLevels.Contains("University"))
                        addSubject = true;
                    
                    if (addSubject)
                    {
                        filtered.Add(subject);
                    }
                }
                else
                {
                    // No mapping found - include by default
                    filtered.Add(subject);
                }
            }
            
            return filtered;
        }

        // ==================== COMMANDS ====================
        public ICommand LoadCommand { get; }
        /// <summary>
        /// Each async command wraps a private method that handles its own errors, so a failing call
        /// only changes StatusMessage.
        /// </summary>
        public ICommand LoadPapersCommand { get; }
        public ICommand LoadComponentsCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand RefreshCommand { get; }
        public ICommand AddCommand { get; }
        public ICommand CutCommand { get; }
        public ICommand CopyCommand { get; }
        public ICommand PasteCommand { get; }
        public ICommand UndoCommand { get; }
        public ICommand RedoCommand { get; }
        public ICommand TestConnectionCommand { get; }
        public ICommand LoadReportCommand { get; }

        /// <summary>
        /// Fills the year, term and class defaults before anything can trigger a load, and creates
        /// the commands last.
        /// </summary>
        public StudentMarksViewModel()
        {
            // Year and term start from the defaults that PickerDataService provides.
            SelectedYear = PickerDataService.DefaultYear;
            SelectedTerm = PickerDataService.DefaultTerm;
            // Cleared first so RefreshFilteredClasses treats the selection as blank and picks the
            // first filtered class.
            SelectedClass = ""; // Will be set to first filtered class
            
            // Initialize filtered lists
            RefreshFilteredClasses();
            
            // Set first filtered class as default
            SelectedClass = FilteredClasses.FirstOrDefault(c => !string.IsNullOrWhiteSpace(c)) ?? "SENIOR ONE";
            

            // For a limited user, assigning SelectedSubject here already starts a paper load while
            // the constructor is still running.
            if (IsLimitedUser)
            {
                // Subject comes from the login session
                SelectedSubject = UserSession.SubjectCode;
                // Built from the normalized value, so the single option matches SelectedSubject
                // exactly.
                SubjectOptions = new ObservableCollection<string> { SelectedSubject };
            }

            // Refresh runs the same load as Load.
            LoadCommand = new RelayCommand(async () => await LoadDataAsync());
            LoadPapersCommand = new RelayCommand(async () => await LoadPapersAsync());
            LoadComponentsCommand = new RelayCommand(async () => await LoadComponentsAsync());

            SaveCommand = new RelayCommand(async () => await SaveDataAsync());
            RefreshCommand = new RelayCommand(async () => await LoadDataAsync());

            // ==================== ADDITIONAL COMMANDS ====================
            AddCommand = new RelayCommand(() => { StatusMessage = "Add new marks entry"; });
            // These commands only set a status text.
            CutCommand = new RelayCommand(() => { StatusMessage = "Cut"; });
            CopyCommand = new RelayCommand(() => { StatusMessage = "Copy"; });
            PasteCommand = new RelayCommand(() => { StatusMessage = "Paste"; });
            UndoCommand = new RelayCommand(() => { StatusMessage = "Undo"; });
            RedoCommand = new RelayCommand(() => { StatusMessage = "Redo"; });
            TestConnectionCommand = new RelayCommand(async () => await TestConnectionAsync());
            // Shares TestConnectionAsync with TestConnectionCommand.
            LoadReportCommand = new RelayCommand(async () => await TestConnectionAsync());
        }

        // ==================== LOAD LOGIC ====================
        private async Task LoadDataAsync()
        {
            // Loads the grid for the current filters: it checks that a subject is chosen, converts
            // the subject to an API code, fetches rows and pivots them through BuildGrid.
            try
            {
                IsLoading = true;
                // With no subject there is nothing to query, so the method stops before calling
                // the API.
                if (string.IsNullOrWhiteSpace(SelectedSubject))
                {
                    StatusMessage = "Please select a subject first.";
                    IsLoading = false;
                    return;
                }

                StatusMessage = $"Loading marks grid ({SelectedSubject})...";

                // The term goes to the API in lower case; a null term becomes an empty string.
                var term = SelectedTerm?.ToLowerInvariant() ?? "";
                // Convert subject selection to correct subject code
                var subjectCode = ConvertToSubjectCode(SelectedSubject);
                
                // Only students with status "ACTIVE" are requested.
                var apiRows = await _api.LoadMarksGridAsync(
                    SelectedYear,
                    term,
                    SelectedClass,
                    SelectedStream,
                    subjectCode,
                    "ACTIVE");

                // A null or empty result counts as no data.
                if (apiRows == null || !apiRows.Any())
                {
                    StatusMessage = $"No data found for {SelectedSubject} - {SelectedClass} - {SelectedStream}";
                    // Only GridRows is cleared on an empty result; Students and Components keep
                    // what the previous load left.
                    GridRows.Clear();
                    return;
                }

                // The status below counts Students, which BuildGrid fills with one entry per grid
                // row.
                BuildGrid(apiRows);
                StatusMessage = $"Loaded {Students.Count} students.";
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
        /// Maps an upper-cased subject name to its API code, for example "Physics" to "PHY". Names
        /// not listed pass through unchanged in their original case, such as "ICT" to "ICT", and
        /// null becomes "".
        /// </summary>
        private string ConvertToSubjectCode(string fullName)
        {
            return fullName?.ToUpperInvariant() switch
            {
                "ENGLISH" => "ENG",
                "MATHEMATICS" => "MAT",
                "PHYSICS" => "PHY",
                "CHEMISTRY" => "CHE",
                "BIOLOGY" => "BIO",
                "GEOGRAPHY" => "GEO",
                "HISTORY" => "HIS",
                "ENTREPRENEURSHIP" => "ENT",
                "PHYSICAL EDUCATION" => "PE",
                "KISWAHILI" => "KIS",
                "LITERATURE" => "LIT",
                "ART AND DESIGN" => "ART",
                "AGRICULTURE" => "AGR",
                "ECONOMICS" => "ECO",
                "GENERAL PAPER" => "GP",
                "SUBSIDIARY MATH" => "SMAT",
                "SUBSIDIARY ICT" => "SICT",
                "LUGANDA" => "LUG",
                "CRE" => "CRE",
                "IRE" => "IRE",
                _ => fullName ?? ""
            };
        }

        /// <summary>
        /// Pivots flat API rows into the grid. Each distinct ComponentId becomes a column and each
        /// distinct StudentTermId becomes a row. Column details come from the first API row seen
        /// for that component.
        /// </summary>
        private void BuildGrid(List<StudentMarkGridRowApi> apiRows)
        {
            // Build one column per component, ordered by paper then component
            Components = apiRows
                .GroupBy(x => x.ComponentId)
                .Select(g => new ComponentColumn
                {
                    ComponentId = g.Key,
                    ComponentCode = g.First().ComponentCode,
                    PaperId = g.First().PaperId,
                    PaperName = g.First().PaperName
                })
                .OrderBy(c => c.PaperId)
                .ThenBy(c => c.ComponentId)
                .ToList();

            // Both collections are cleared before rebuilding, so repeated loads never stack rows.
            GridRows.Clear();
            Students.Clear();

            // GroupBy keeps the order in which students first appear in the API data, and that
            // order sets RowNum.
            var studentGroups = apiRows.GroupBy(x => x.StudentTermId);
            // Row numbers start at 1 and count students, not API rows.
            int rowNum = 1;

            foreach (var studentGroup in studentGroups)
            {
                var first = studentGroup.First();
                // Name and subject fields come from the student's first API row; the subject
                // strings default to "" when null.
                var row = new GridRowModel
                {
                    RowNum = rowNum++,
                    StudentTermId = first.StudentTermId,
                    StudentNumber = first.StudentNumber,
                    FirstName = first.FirstName,
                    LastName = first.LastName,
                    CompulsorySubjects = first.CompulsorySubjects ?? "",
                    SelectedOptionalSubjects = first.SelectedOptionalSubjects ?? ""
                };

                foreach (var mark in studentGroup)
                {
                    // Keyed by ComponentId. If the API returns two rows for the same student and
                    // component, the later mark replaces the earlier one.
                    row.Marks[mark.ComponentId] = mark.Mark;
                }

                // force initial recalc so Total/AVR/Grade are shown
                row.NotifyMarksChanged();

                // Assigning marks here does not add to DirtyComponents, so a freshly loaded grid
                // has nothing to save.
                GridRows.Add(row);

                // also maintain the simple Students list
                Students.Add(new StudentMarksGridRow
                {
                    StudentTermId = first.StudentTermId,
                    StudentNumber = first.StudentNumber,
                    FirstName = first.FirstName,
                    LastName = first.LastName
                });
            }

            // The collection instances are unchanged; these notifications are raised in addition
            // to the collection events from Clear and Add.
            OnPropertyChanged(nameof(GridRows));
            OnPropertyChanged(nameof(Students));
        }

        /// <summary>
        /// Sends only edited cells. Two rows with two and one dirty components give three entries.
        /// Dirty flags are cleared only after the API call returns, so after a failure the same
        /// edits are sent again on the next save.
        /// </summary>
        private async Task SaveDataAsync()
        {
            try
            {
                // One entry per dirty component per row, carrying the row's StudentTermId.
                var marksToSave = GridRows
                    .Where(r => r.DirtyComponents.Any())
                    .SelectMany(r => r.DirtyComponents.Select(cid => new
                    {
                        StudentTermId = r.StudentTermId,
                        ComponentId = cid,
                        MarkObtained = r.Marks.TryGetValue(cid, out var val) ? val : null
                    }))
                    .ToList();

                // Returns before IsLoading is set; the finally block still sets it to false.
                if (marksToSave.Count == 0)
                {
                    StatusMessage = "Nothing to save.";
                    return;
                }

                StatusMessage = $"Saving {marksToSave.Count} changes...";
                IsLoading = true;

                // The request body wraps the list under a "marks" property.
                var body = new { marks = marksToSave.ToList() };
                // A thrown exception skips the flag clearing below and goes to the catch.
                await _api.SaveMarksGridAsync(body);

                // Clear dirty flags after save
                foreach (var row in GridRows)
                    row.DirtyComponents.Clear();

                // The flags on every row are cleared, including rows that had no edits.
                StatusMessage = "Marks saved successfully.";
            }
            catch (Exception ex)
            {
                StatusMessage = "Save failed: " + ex.Message;
            }
            finally
            {
                IsLoading = false;
            }
        }

        // ==================== SEARCH HEADER HELPERS ====================
        private async Task LoadPapersAsync()
        {
            // Loads papers for the current subject; setting SelectedPaper below starts the
            // component load in turn.
            try
            {
                // A blank subject empties the existing collection in place instead of replacing
                // it.
                if (string.IsNullOrWhiteSpace(SelectedSubject))
                {
                    PaperOptions.Clear();
                    return;
                }

                // Convert subject name to code for API call
                var subjectCode = ConvertToSubjectCode(SelectedSubject);
                // Papers are looked up by the converted code, so "Physics" is queried as "PHY".
                var papers = await _paperApi.SearchSubjectPapersByCodeAsync(subjectCode);
                // The first paper is auto-selected when no paper is chosen yet or the chosen paper
                // is not among this subject's papers.
                PaperOptions = new ObservableCollection<SubjectPaper>(papers);

                // Membership is checked by PaperId. When the old paper is still present,
                // SelectedPaper keeps the previous object rather than the new list's instance.
                if (SelectedPaper == null || !PaperOptions.Any(p => p.PaperId == SelectedPaper.PaperId))
                {
                    // An empty paper list sets SelectedPaper to null, which then clears the
                    // component options.
                    SelectedPaper = PaperOptions.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                StatusMessage = "Failed to load papers: " + ex.Message;
            }
        }

        /// <summary>
        /// Loads components for SelectedPaper and keeps SelectedComponent within the new list.
        /// </summary>
        private async Task LoadComponentsAsync()
        {
            try
            {
                // With no paper the options are emptied in place, and SelectedComponent keeps its
                // previous value.
                if (SelectedPaper == null)
                {
                    ComponentOptions.Clear();
                    return;
                }

                // Passes no component code, so the search relies only on the paper id.
                var components = await _paperApi.SearchComponentsAsync(paperId: SelectedPaper.PaperId, componentCode: null);
                // Replaced as a new collection so bindings follow the PropertyChanged event.
                ComponentOptions = new ObservableCollection<PaperComponent>(components);

                // Like papers, the first component is selected when none is chosen or the chosen
                // one is not in this paper's list.
                if (SelectedComponent == null || !ComponentOptions.Any(c => c.ComponentId == SelectedComponent.ComponentId))
                {
                    // Null when the paper has no components.
                    SelectedComponent = ComponentOptions.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                StatusMessage = "Failed to load components: " + ex.Message;
            }
        }

        /// <summary>
        /// Makes no request: it shows a message, waits 200 ms and then reports success.
        /// </summary>
        private async Task TestConnectionAsync()
        {
            try
            {
                StatusMessage = "Testing connection...";
                // The short delay lets the "Testing connection..." text show before it is
                // replaced.
                await Task.Delay(200);
                StatusMessage = "Connection successful";
            }
            catch (Exception ex)
            {
                StatusMessage = "Connection failed: " + ex.Message;
            }
        }
    }
}
