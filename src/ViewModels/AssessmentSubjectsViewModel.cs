/*
 * Loads students for a chosen year, term and class. It fetches each student's optional-subject
 * choices and shows them as a paged grid whose edits can be saved back in one bulk request.
 * LoadDataAsync fills the private full list _allStudentAssessments and resets CurrentPage, whose
 * setter calls UpdatePagedData to cut the visible slice into PagedStudentAssessments. PageSize and
 * TotalPages drive the same slicing, and the four paging commands move CurrentPage within
 * 1..TotalPages. The level toggles rerun RefreshFilteredClasses, which narrows the class picker
 * and may change SelectedClass. SaveDataAsync sends only the visible slice, using the same subject
 * codes the load maps from.
 */
using ObvoTix.DTOs;
using ObvoTix.Models;
using ObvoTix.Services;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.IO;

namespace ObvoTix.ViewModels
{
    /// <summary>
    /// View model for the optional-subjects grid; the view follows it through the property-change
    /// notifications raised from its setters.
    /// </summary>
    public class AssessmentSubjectsViewModel : INotifyPropertyChanged
    {
        // Simplified pagination using only ObservableCollection
        private ObservableCollection<AssessmentSubjectsModel> _pagedStudentAssessments = new ObservableCollection<AssessmentSubjectsModel>();
        /// <summary>
        /// Holds only the visible slice. UpdatePagedData replaces the whole collection rather than
        /// editing it, so the grid refreshes through this setter's notification.
        /// </summary>
        public ObservableCollection<AssessmentSubjectsModel> PagedStudentAssessments
        {
            get => _pagedStudentAssessments;
            set { _pagedStudentAssessments = value; OnPropertyChanged(nameof(PagedStudentAssessments)); }
        }

       // Pagination properties
        private int _currentPage = 1;
        /// <summary>
        /// Setting the page always rebuilds the slice, even when the value is unchanged. No
        /// clamping is done here, so callers must keep it within 1..TotalPages; the paging commands
        /// do this through their can-execute checks.
        /// </summary>
        public int CurrentPage
        {
            get => _currentPage;
            set 
            { 
                _currentPage = value; 
                OnPropertyChanged(nameof(CurrentPage));
                UpdatePagedData();
            }
        }

        private int _pageSize = 50;
        /// <summary>
        /// Changing the size recomputes TotalPages from TotalRecords and then goes back to page 1.
        /// Example: 120 records at size 50 give Ceiling(2.4) = 3 pages, while size 0 means show all
        /// and gives a single page.
        /// </summary>
        public int PageSize
        {
            get => _pageSize;
            set 
            { 
                _pageSize = value; 
                OnPropertyChanged(nameof(PageSize));
                TotalPages = PageSize > 0 ? (int)Math.Ceiling((double)TotalRecords / PageSize) : 1;
                CurrentPage = 1; // Reset to first page
                UpdatePagedData();
            }
        }

        // Page size options (0 shows all records)
        public int[] PageSizeOptions { get; } = { 25, 50, 100, 200, 0 };

        private int _totalPages;
        public int TotalPages
        {
            get => _totalPages;
            set { _totalPages = value; OnPropertyChanged(nameof(TotalPages)); }
        }

        private int _totalRecords;
        /// <summary>
        /// TotalRecords and TotalPages are set only by LoadDataAsync and the PageSize setter;
        /// assigning them does not rebuild the slice.
        /// </summary>
        public int TotalRecords
        {
            get => _totalRecords;
            set { _totalRecords = value; OnPropertyChanged(nameof(TotalRecords)); }
        }
        /// <summary>
        /// Supplies the default year and term and the full class list that RefreshFilteredClasses
        /// narrows.
        /// </summary>
        public PickerDataService PickerDataService { get; } = new PickerDataService();
        public int MaleStudentsCount
        {
            get => _maleStudentsCount;
            set { _maleStudentsCount = value; OnPropertyChanged(nameof(MaleStudentsCount)); }
        }

        public int FemaleStudentsCount
        {
            get => _femaleStudentsCount;
            set { _femaleStudentsCount = value; OnPropertyChanged(nameof(FemaleStudentsCount)); }
        }

        public DateTime LastUpdated
        {
            get => _lastUpdated;
            set { _lastUpdated = value; OnPropertyChanged(nameof(LastUpdated)); }
        }

        /// <summary>
        /// Single status line for the view; loading and saving report progress, record counts and
        /// error text here.
        /// </summary>
        public string StatusMessage
        {
            get => _statusMessage;
            set { _statusMessage = value; OnPropertyChanged(nameof(StatusMessage)); }
        }

        // Filter properties for basic data
        private ObservableCollection<AssessmentSubjectsModel> _allStudentAssessments = new ObservableCollection<AssessmentSubjectsModel>();
        private string _statusMessage = "Ready";
        private string _selectedYear = string.Empty;
        private string _selectedTerm = string.Empty;
        private string _selectedClass = string.Empty;
        private bool _isLoading;
        private bool _isNurserySelected;
        private bool _isKindergartenSelected;
        private bool _isPrimarySelected;
        /// <summary>
        /// Secondary is the only level on at start, so the class picker first lists classes
        /// beginning with SENIOR.
        /// </summary>
        private bool _isSecondarySelected = true;
        private bool _isTertiarySelected;
        private bool _isUniversitySelected;
        private DateTime _lastUpdated;
        
        // Statistics
        private int _maleStudentsCount;
        private int _femaleStudentsCount;
        
        // Filter Properties
        private ObservableCollection<string> _filteredClasses = new ObservableCollection<string>();

        #region Properties

        public string SelectedYear
        {
            get => _selectedYear;
            set { _selectedYear = value; OnPropertyChanged(nameof(SelectedYear)); }
        }
        public string SelectedTerm
        {
            get => _selectedTerm;
            set { _selectedTerm = value; OnPropertyChanged(nameof(SelectedTerm)); }
        }
        public string SelectedClass
        {
            get => _selectedClass;
            set { _selectedClass = value; OnPropertyChanged(nameof(SelectedClass)); }
        }
 
        /// <summary>
        /// Raises a notification only when the value actually changes, unlike the other setters in
        /// this class.
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading != value)
                {
                    _isLoading = value;
                    OnPropertyChanged(nameof(IsLoading));
                }
            }
        }

        // Level Filter Toggles
        public bool IsNurserySelected
        {
            get => _isNurserySelected;
            set
            {
                _isNurserySelected = value;
                OnPropertyChanged(nameof(IsNurserySelected));
                // Each level toggle reruns the class filter at once, which can also replace
                // SelectedClass.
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

        /// <summary>
        /// RefreshFilteredClasses replaces this collection wholesale on every run.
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



        #endregion

        #region Commands

        public ICommand LoadCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand RefreshCommand { get; }
        public ICommand AddCommand { get; }
        public ICommand CutCommand { get; }
        public ICommand CopyCommand { get; }
        public ICommand PasteCommand { get; }
        public ICommand UndoCommand { get; }
        public ICommand RedoCommand { get; }
        public ICommand TestConnectionCommand { get; }
        public ICommand FirstPageCommand { get; }
        public ICommand PrevPageCommand { get; }
        public ICommand NextPageCommand { get; }
        public ICommand LastPageCommand { get; }

        #endregion

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Sets defaults in order: year and term first, then the class list, then the class itself.
        /// </summary>
        public AssessmentSubjectsViewModel()
        {
            _isLoading = false;

            // Defaults from shared picker data
            SelectedYear = PickerDataService.DefaultYear;
            SelectedTerm = PickerDataService.DefaultTerm;

            // Initialize filtered classes based on default Level toggles
            RefreshFilteredClasses();
            // Assigned after the first filter pass, which ran while SelectedClass was still empty
            // and so skipped its fallback; this value is not checked against FilteredClasses.
            SelectedClass = "SENIOR ONE";

            // Initialize commands
            LoadCommand = new RelayCommand(async () => await LoadDataAsync());
            SaveCommand = new RelayCommand(async () => await SaveDataAsync(), () => true);
            RefreshCommand = new RelayCommand(async () => await LoadDataAsync());
            AddCommand = new RelayCommand(AddNew);
            CutCommand = new RelayCommand(Cut);
            CopyCommand = new RelayCommand(Copy);
            PasteCommand = new RelayCommand(Paste);
            UndoCommand = new RelayCommand(Undo);
            RedoCommand = new RelayCommand(Redo);
            TestConnectionCommand = new RelayCommand(async () => await TestConnectionAsync());
            // The paging commands only change CurrentPage, whose setter rebuilds the slice. Their
            // can-execute checks keep the page within 1..TotalPages; for example, Next is disabled
            // on page 3 of 3.
            FirstPageCommand = new RelayCommand(() => CurrentPage = 1, () => CurrentPage > 1);
            PrevPageCommand = new RelayCommand(() => CurrentPage--, () => CurrentPage > 1);
            NextPageCommand = new RelayCommand(() => CurrentPage++, () => CurrentPage < TotalPages);
            LastPageCommand = new RelayCommand(() => CurrentPage = TotalPages, () => CurrentPage < TotalPages);

            // Initial filtered list refresh
            RefreshFilteredClasses();
        }

        #region Filter Logic

        /// <summary>
        /// Rebuilds FilteredClasses from the full class list by level. A non-empty entry is
        /// compared in upper case and kept if a selected level matches it, or if no level toggle is
        /// on at all. Example with only Secondary on: Senior One becomes SENIOR ONE, starts with
        /// SENIOR and is kept, while Primary Three is dropped.
        /// </summary>
        private void RefreshFilteredClasses()
        {
            var allClasses = PickerDataService.Classes.ToList();
            var filtered = new System.Collections.Generic.List<string>();

            foreach (var cls in allClasses)
            {
                // Null or empty entries are kept whatever the toggles are, and skip the
                // upper-casing.
                if (string.IsNullOrEmpty(cls))
                {
                    filtered.Add(cls);
                    continue;
                }

                var upperCls = cls.ToUpperInvariant();
                bool includeClass = false;

                // Nursery (Special case)
                if (IsNurserySelected && upperCls == "NURSERY")
                {
                    includeClass = true;
                }
                // Kindergarten
                else if (IsKindergartenSelected && (upperCls == "BABY" || upperCls == "MIDDLE" || upperCls == "TOP"))
                {
                    includeClass = true;
                }
                // Primary
                else if (IsPrimarySelected && upperCls.StartsWith("PRIMARY"))
                {
                    includeClass = true;
                }
                // Secondary
                else if (IsSecondarySelected && upperCls.StartsWith("SENIOR"))
                {
                    includeClass = true;
                }
                // Tertiary
                else if (IsTertiarySelected && (upperCls == "TERTIARY"))
                {
                    includeClass = true;
                }

                // If nothing is selected, show all
                if (!IsNurserySelected && !IsKindergartenSelected && !IsPrimarySelected && !IsSecondarySelected && !IsTertiarySelected && !IsUniversitySelected)
                {
                    includeClass = true;
                }

                if (includeClass)
                {
                    filtered.Add(cls);
                }
            }

            // A new collection is assigned so that the picker rebinds through the property
            // notification.
            FilteredClasses = new ObservableCollection<string>(filtered);

            // If current selection is no longer in filtered list, switch to first available
            if (!string.IsNullOrEmpty(SelectedClass) && !filtered.Contains(SelectedClass))
            {
                // The membership test is an exact, case-sensitive match on the original text. On a
                // miss the selection falls back to the first non-blank class, or to an empty
                // string when no such class remains; an empty SelectedClass is left alone.
                SelectedClass = FilteredClasses.FirstOrDefault(c => !string.IsNullOrEmpty(c)) ?? "";
            }
        }

        /// <summary>
        /// Cuts the current page out of the full list. Example: page 3 at size 50 skips 100 and
        /// takes 50, showing records 101 to 150. With size 0 the skip is 0 and the take is the
        /// whole count, so every record is shown; a page past the end yields an empty slice.
        /// </summary>
        private void UpdatePagedData()
        {
            var skip = (CurrentPage - 1) * PageSize;
            var take = PageSize > 0 ? PageSize : _allStudentAssessments.Count;

            var paged = _allStudentAssessments.Skip(skip).Take(take).ToList();
            PagedStudentAssessments = new ObservableCollection<AssessmentSubjectsModel>(paged);
        }

        #endregion

        #region Command Methods

        /// <summary>
        /// Fetches the student list for the selected year, term and class. For each student with a
        /// non-blank number it then awaits a separate optional-subject request, so a class of n
        /// students costs up to n + 1 calls made one after another.
        /// </summary>
        private async Task LoadDataAsync()
        {
            try
            {
                IsLoading = true;
                StatusMessage = "Loading subjects data...";

                // A new client is created for every load.
                var api = StudentsApiClient.CreateDefault();
                var students = await api.LoadStudentsAsync(SelectedYear, SelectedTerm, SelectedClass);

                // With no students the early return empties the store, page and totals, so the
                // grid no longer shows the previous class.
                if (students.Count == 0)
                {
                    _allStudentAssessments = new ObservableCollection<AssessmentSubjectsModel>();
                    TotalRecords = 0;
                    TotalPages = PageSize > 0 ? (int)Math.Ceiling((double)TotalRecords / PageSize) : 1;
                    CurrentPage = 1;
                    // friendly status instead of popup (prevents annoying spam during typing)
                    StatusMessage = "No students returned. Check SelectedYear/Term/Class or API filtering.";
                    IsLoading = false;
                    return;
                }

                var studentAssessments = new ObservableCollection<AssessmentSubjectsModel>();

                foreach (var student in students)
                {
                    // Null text fields from the service become empty strings, so later checks and
                    // the grid never see null.
                    var assessment = new AssessmentSubjectsModel
                    {
                        StudentTermId = student.StudentTermId,
                        StudentNumber = student.StudentNumber ?? "",
                        FirstName = student.FirstName ?? "",
                        LastName  = student.LastName  ?? "",
                        OtherName = student.OtherName ?? "",
                        Class     = student.Class     ?? "",
                        Stream    = student.Stream    ?? "",
                    };

                    if (!string.IsNullOrWhiteSpace(assessment.StudentNumber))
                    {
                        // The lookup passes the picker's class, not the student's own Class value.
                        var optional = await api.GetOptionalSubjectsAsync(
                            assessment.StudentNumber,
                            SelectedYear,
                            SelectedTerm,
                            SelectedClass
                        );

                        foreach (var o in optional)
                        {
                            // Codes are trimmed and upper-cased before matching, so " ent" sets
                            // Entrepreneurship. Unknown codes are ignored, and subjects absent
                            // from the reply keep the model's initial value. This list of codes
                            // must stay in step with the one SaveDataAsync sends.
                            switch ((o.SubjectCode ?? "").Trim().ToUpperInvariant())
                            {
                                case "ENT":  assessment.Entrepreneurship = o.IsSelected; break;
                                case "PE":   assessment.PhysicalEducation = o.IsSelected; break;
                                case "KIS":  assessment.Kiswahili = o.IsSelected; break;
                                case "CRE":  assessment.ChristianReligiousEducation = o.IsSelected; break;
                                case "IRE":  assessment.IslamicReligiousEducation = o.IsSelected; break;
                                case "ICT":  assessment.ComputerStudies = o.IsSelected; break;
                                case "LUG":  assessment.Luganda = o.IsSelected; break;
                                case "LIT":  assessment.LiteratureInEnglish = o.IsSelected; break;
                                case "ART":  assessment.ArtAndDesign = o.IsSelected; break;
                                case "AGR":  assessment.Agriculture = o.IsSelected; break;
                                case "ECO":  assessment.Economics = o.IsSelected; break;
                                case "FRE":  assessment.French = o.IsSelected; break;
                                case "ARA":  assessment.Arabic = o.IsSelected; break;
                                case "MUS":  assessment.Music = o.IsSelected; break;
                                case "SMAT": assessment.SubsidiaryMath = o.IsSelected; break;
                                case "SICT": assessment.SubsidiaryIct = o.IsSelected; break;
                            }
                        }
                    }

                    studentAssessments.Add(assessment);
                }

                // keep the pager store
                _allStudentAssessments = studentAssessments;
                TotalRecords = _allStudentAssessments.Count;
                TotalPages = PageSize > 0 ? (int)Math.Ceiling((double)TotalRecords / PageSize) : 1;
                LastUpdated = DateTime.Now;
                // The page is set last because its setter slices _allStudentAssessments, so the
                // store and the totals must already hold the new data.
                CurrentPage = 1;

                StatusMessage = $"Loaded {TotalRecords} students for subjects";
                IsLoading = false;

            }
            catch (Exception ex)
            {
                // IsLoading is reset here as well as on both success paths, so a failure does not
                // leave the view in its busy state.
                StatusMessage = "Error loading subjects data: " + ex.Message;
                IsLoading = false;
                MessageBox.Show("Failed to load subjects data: " + ex.Message, "Error",
                                MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }



        /// <summary>
        /// Sends one bulk request built from the visible page. Each student with a non-blank number
        /// adds 16 rows, one per code, carrying true and false alike, so a cleared checkbox goes
        /// out as an explicit deselection. Example: a page of 50 such students sends 800 rows.
        /// </summary>
        private async Task SaveDataAsync()
        {
            try
            {
                StatusMessage = "Saving subjects data...";
                var api = StudentsApiClient.CreateDefault();

                // Convert all rows on the CURRENT page into listed subject codes
                var rows = new System.Collections.Generic.List<StudentOptionalSubjectRow>();
                foreach (var st in PagedStudentAssessments)
                {
                    // A row without a student number cannot be keyed on the server, so it is left
                    // out.
                    if (string.IsNullOrWhiteSpace(st.StudentNumber)) continue;

                    // This local helper captures the current student and the shared rows list, and
                    // trims the student number on every row it adds.
                    void add(string code, bool selected)
                        => rows.Add(new StudentOptionalSubjectRow
                        {
                            StudentNumber = st.StudentNumber.Trim(),
                            SubjectCode   = code,
                            IsSelected    = selected
                        });

                    add("ENT",  st.Entrepreneurship);
                    add("PE",   st.PhysicalEducation);
                    add("KIS",  st.Kiswahili);
                    add("CRE",  st.ChristianReligiousEducation);
                    add("IRE",  st.IslamicReligiousEducation);
                    add("ICT",  st.ComputerStudies);
                    add("LUG",  st.Luganda);
                    add("LIT",  st.LiteratureInEnglish);
                    add("ART",  st.ArtAndDesign);
                    add("AGR",  st.Agriculture);
                    add("ECO",  st.Economics);
                    add("FRE",  st.French);
                    add("ARA",  st.Arabic);
                    add("MUS",  st.Music);
                    add("SMAT", st.SubsidiaryMath);
                    add("SICT", st.SubsidiaryIct);
                }

                // Year, term and class come from the pickers rather than from the rows, and Stream
                // is sent as null.
                var req = new BulkUpdateOptionalSubjectsPerStudentRequest
                {
                    AcademicYear = SelectedYear,
                    Term = SelectedTerm,
                    Class = SelectedClass,
                    Stream = null,
                    Rows = rows
                };

                var res = await api.BulkUpsertOptionalSubjectsPerStudentAsync(req);
                // A reply with Success false only updates the status line; a message box appears
                // only when an exception is thrown.
                StatusMessage = res.Success ? "Saved successfully: " + res.Message : "Save failed: " + res.Message;
            }
            catch (Exception ex)
            {
                StatusMessage = "Error saving subjects data: " + ex.Message;
                MessageBox.Show("Failed to save subjects data: " + ex.Message, "Error",
                                MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        private void AddNew()
        {
        }

        private void Cut()
        {
        }
        
        private void Copy()
        {
        }
        
        private void Paste()
        {
        }
        
        private void Undo()
        {
        }
        
        private void Redo()
        {
        }

        private async Task TestConnectionAsync()
        {
        }

        #endregion
    }
}
