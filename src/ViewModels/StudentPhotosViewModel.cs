/*
 * Drives a WPF student photo album: it loads student rows from an API client, or takes rows handed
 * over by another page, matches each row to an image file on disk, and filters and sorts the rows
 * into a bound collection. The same rows can be exported to a paged PDF with QuestPDF. Every load
 * refills the private cache `_allStudents`, and `ApplyFiltersToAlbum` is the only step that adds
 * to `Students`; it rebuilds the visible list and both count properties from that cache and the
 * current picker, search and missing-photo settings. The `_loaded*` fields remember the query used
 * for the last API load. `ApplyFilterAsync` calls the API again only when year, term, class,
 * stream or status differ; otherwise it re-filters in memory. Photo paths are resolved once per
 * row at load time and are only checked for existence again when the PDF is built.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using ObvoTix.Pages.Enrollment;
using ObvoTix.Models.Enrollment;
using ObvoTix.Services;
using System.Windows;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ObvoTix.ViewModels
{
    /// <summary>
    /// View model for the photo album page. It raises `PropertyChanged` for each bindable property
    /// so the WPF bindings refresh, and keeps the full loaded data apart from the filtered view.
    /// </summary>
    public class StudentPhotosViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Root folder for student photos. `ResolvePhotoPath` first looks in a year subfolder with
        /// a class folder under it, then in a class folder directly under this root.
        /// </summary>
        private const string PhotoBasePath = @"D:\SCHOOLEASY_PHOTOS";

        /// <summary>
        /// Full result of the last load, before search or picker filtering; `ApplyFiltersToAlbum`
        /// always starts from this list, so filters can be changed or cleared without reloading.
        /// </summary>
        private readonly List<StudentPhotoItem> _allStudents = new();
        /// <summary>
        /// Created once per instance by `CreateDefault` and reused for every API load.
        /// </summary>
        private readonly StudentsApiClient _studentsApi;

        /// <summary>
        /// Supplies the default picker lists and the default year and term; its lists are merged
        /// with values found in loaded data in `UpdateFilterOptionsFromLoadedData`.
        /// </summary>
        public PickerDataService PickerDataService { get; } = new();

        public ObservableCollection<string> AcademicYears { get; } = new();
        public ObservableCollection<string> Terms { get; } = new();
        public ObservableCollection<string> Classes { get; } = new();
        public ObservableCollection<string> Streams { get; } = new();
        public ObservableCollection<string> Categories { get; } = new();
        public ObservableCollection<string> StatusOptions { get; } = new();

        /// <summary>
        /// Filtered, sorted view bound to the album; it is cleared and refilled as a whole rather
        /// than edited item by item.
        /// </summary>
        public ObservableCollection<StudentPhotoItem> Students { get; } = new();

        /// <summary>
        /// Starts as ACTIVE so the first API load asks for active students unless the user changes
        /// the status.
        /// </summary>
        private string _statusFilter = "ACTIVE";
        /// <summary>
        /// These record the year, term, class, stream and status sent with the last successful API
        /// query, in the same normalized form `ApplyFilterAsync` builds, so a plain string
        /// comparison tells whether the cache still matches the pickers.
        /// </summary>
        private string _loadedYear = string.Empty;
        private string _loadedTerm = string.Empty;
        private string _loadedClass = string.Empty;
        private string _loadedStream = string.Empty;
        private string _loadedStatus = string.Empty;

        /// <summary>
        /// Picker selections use "All" to mean no filter; setting them only raises change
        /// notifications and does not filter or reload by itself.
        /// </summary>
        private string? _selectedYear;
        private string? _selectedTerm;
        private string? _selectedClass;
        private string? _selectedStream;
        private string? _selectedCategory;
        public string? SelectedYear
        {
            get => _selectedYear;
            set { _selectedYear = value; OnPropertyChanged(); }
        }

        public string? SelectedTerm
        {
            get => _selectedTerm;
            set { _selectedTerm = value; OnPropertyChanged(); }
        }

        public string? SelectedClass
        {
            get => _selectedClass;
            set { _selectedClass = value; OnPropertyChanged(); }
        }

        public string? SelectedStream
        {
            get => _selectedStream;
            set { _selectedStream = value; OnPropertyChanged(); }
        }

        public string? SelectedCategory
        {
            get => _selectedCategory;
            set { _selectedCategory = value; OnPropertyChanged(); }
        }

        public string StatusFilter
        {
            get => _statusFilter;
            set
            {
                // Blank input falls back to ACTIVE and other input is trimmed and upper-cased, so
                // " inactive" is stored as "INACTIVE" and the filter is never blank after a set.
                var normalized = string.IsNullOrWhiteSpace(value)
                    ? "ACTIVE"
                    : value.Trim().ToUpperInvariant();

                // An early return on an unchanged value avoids needless notifications, which
                // matters because `IsInactiveSelected` writes through this setter.
                if (_statusFilter == normalized)
                    return;

                _statusFilter = normalized;
                OnPropertyChanged();
                // `IsInactiveSelected` is derived from this value, so it must be notified here as
                // well, or a bound toggle would show a stale state.
                OnPropertyChanged(nameof(IsInactiveSelected));
            }
        }

        /// <summary>
        /// Two-way toggle over `StatusFilter`: true maps to INACTIVE and false to ACTIVE. A change
        /// here only alters the status used by the next `ApplyFilterAsync`, which then sees a
        /// mismatch with `_loadedStatus` and reloads.
        /// </summary>
        public bool IsInactiveSelected
        {
            get => StatusFilter == "INACTIVE";
            set => StatusFilter = value ? "INACTIVE" : "ACTIVE";
        }

        private string _searchTerm = string.Empty;
        public string SearchTerm
        {
            get => _searchTerm;
            // A null value is stored as empty so the `Contains` calls in `ApplyFiltersToAlbum`
            // never see null. Setting the term does not filter; the search runs through
            // `ApplyFilterCommand`.
            set { _searchTerm = value ?? string.Empty; OnPropertyChanged(); }
        }





        private string _statusMessage = "Ready";
        public string StatusMessage
        {
            get => _statusMessage;
            set { _statusMessage = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The counts are strings for direct display binding; `ApplyFiltersToAlbum` sets both from
        /// the filtered list, not from the full cache.
        /// </summary>
        private string _photoCount = "0";
        public string PhotoCount
        {
            get => _photoCount;
            set { _photoCount = value; OnPropertyChanged(); }
        }

        private string _totalStudents = "0";
        public string TotalStudents
        {
            get => _totalStudents;
            set { _totalStudents = value; OnPropertyChanged(); }
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set { _isLoading = value; OnPropertyChanged(); }
        }


        private bool _showMissingPhotosOnly;
        public bool ShowMissingPhotosOnly
        {
            get => _showMissingPhotosOnly;
            set
            {
                // Unlike the pickers, this switch re-filters at once. The guard stops a repeated
                // equal value from rebuilding the list again.
                if (_showMissingPhotosOnly == value) return;
                _showMissingPhotosOnly = value;
                OnPropertyChanged();
                // Only the in-memory cache is filtered, so turning this on never triggers an API
                // call.
                ApplyFiltersToAlbum();
            }
        }

        public ICommand LoadPhotosCommand { get; }
        public ICommand ApplyFilterCommand { get; }
        /// <summary>
        /// Alias so a search box and the filter button share one command and one code path.
        /// </summary>
        public ICommand SearchCommand => ApplyFilterCommand;
        public ICommand ExportPdfCommand { get; }

        /// <summary>
        /// Default constructor: it creates the API client and commands, then fills the pickers from
        /// `PickerDataService`. It loads no students until a command runs.
        /// </summary>
        public StudentPhotosViewModel()
        {
            _studentsApi = StudentsApiClient.CreateDefault();

            // The async lambdas are fire-and-forget from the command's side, so each target method
            // catches its own errors and reports them through `StatusMessage` and a message box.
            LoadPhotosCommand = new RelayCommand(async () => await LoadStudentsAsync());
            ApplyFilterCommand = new RelayCommand(async () => await ApplyFilterAsync());
            ExportPdfCommand = new RelayCommand(async () => await ExportPdfAsync());

            InitializeFilters();
        }

        /// <summary>
        /// Fills every picker with "All" first, followed by the service's non-blank values, then
        /// picks starting selections. It must run before any load, because the loads read these
        /// selections.
        /// </summary>
        private void InitializeFilters()
        {
            // "All" is placed first so it survives `SetCollection`'s first-wins de-duplication and
            // stays at the top of each list.
            SetCollection(AcademicYears, new[] { "All" }.Concat(PickerDataService.Years.Where(y => !string.IsNullOrWhiteSpace(y))));
            SetCollection(Terms, new[] { "All" }.Concat(PickerDataService.Terms.Where(t => !string.IsNullOrWhiteSpace(t))));
            SetCollection(Classes, new[] { "All" }.Concat(PickerDataService.Classes.Where(c => !string.IsNullOrWhiteSpace(c))));
            SetCollection(Streams, new[] { "All" }.Concat(PickerDataService.Streams.Where(s => !string.IsNullOrWhiteSpace(s))));
            SetCollection(Categories, new[] { "All" }.Concat(PickerDataService.Categories.Where(c => !string.IsNullOrWhiteSpace(c))));
            // The status list has no "All" entry, so the status filter always names one of the two
            // states.
            SetCollection(StatusOptions, new[] { "ACTIVE", "INACTIVE" });

            // The default year is used only if it appears in the list by exact, case-sensitive
            // `Contains`; otherwise the picker falls back to "All". The same rule applies to the
            // term below.
            SelectedYear = !string.IsNullOrWhiteSpace(PickerDataService.DefaultYear) && AcademicYears.Contains(PickerDataService.DefaultYear)
                ? PickerDataService.DefaultYear
                : "All";

            SelectedTerm = !string.IsNullOrWhiteSpace(PickerDataService.DefaultTerm) && Terms.Contains(PickerDataService.DefaultTerm)
                ? PickerDataService.DefaultTerm
                : "All";

            // Class, stream and category always start unfiltered, and status starts as ACTIVE.
            SelectedClass = "All";
            SelectedStream = "All";
            SelectedCategory = "All";
            StatusFilter = "ACTIVE";
        }

        /// <summary>
        /// Builds the album from rows another page already holds, with no API call. The section
        /// argument is not used; the pickers are filled first, then set to the page's values.
        /// </summary>
        public StudentPhotosViewModel(List<StudentBasicClientModel> basicRows,
                           string year, string term,
                           string className, string stream,
                            string section)
        {
            // Same setup as the default constructor; the commands must exist before the
            // handed-over rows are shown so the page can re-query later.
            _studentsApi = StudentsApiClient.CreateDefault();

            LoadPhotosCommand = new RelayCommand(async () => await LoadStudentsAsync());
            ApplyFilterCommand = new RelayCommand(async () => await ApplyFilterAsync());
            ExportPdfCommand = new RelayCommand(async () => await ExportPdfAsync());

            InitializeFilters();
            // The pickers are filled before the rows are copied in, so the page's year, term,
            // class and stream replace the defaults afterwards. The `_loaded*` fields are left
            // untouched, so the first filter command usually goes back to the API.
            LoadFromBasicPageRows(basicRows, year, term, className, stream, section);
        }

        /// <summary>
        /// Copies rows already held by another page into the cache, matches a photo for each,
        /// applies the caller's picker values and filters locally. The API is not called.
        /// </summary>
        private void LoadFromBasicPageRows(
            List<StudentBasicClientModel> rows,
            string year, string term,
            string className, string stream,
            string section)
        {
            Students.Clear();
            _allStudents.Clear();

            // Null fields become empty strings so later comparisons and searches never meet null.
            // Categories are copied as they are, without the ARTS and SCIENCES grouping the API
            // load applies.
            foreach (var s in rows)
            {
                _allStudents.Add(new StudentPhotoItem
                {
                    StudentNumber = s.StudentNumber ?? "",
                    FirstName = s.FirstName ?? "",
                    LastName = s.LastName ?? "",
                    OtherName = s.OtherName ?? "",
                    Class = s.Class ?? "",
                    Stream = s.Stream ?? "",
                    AcademicYear = s.AcademicYear ?? "",
                    Term = s.Term ?? "",
                    Category = s.Category ?? "",
                    PhotoPath = ResolvePhotoPath(
                                    s.AcademicYear, s.Class, s.Stream,
                                    s.LastName, s.FirstName, s.OtherName)
                });
            }

            // These are set directly and are not checked against the picker lists, so a value
            // missing from a list is still used as a filter.
            SelectedYear = year;
            SelectedTerm = term;
            SelectedClass = className;
            SelectedStream = stream;
            // An empty category counts as no category filter in `ApplyFiltersToAlbum`, so every
            // category from the handed-over rows is shown.
            SelectedCategory = "";

            // The counts set just below repeat what `ApplyFiltersToAlbum` already wrote; the
            // status message reports the filtered count, not the number of rows handed in.
            ApplyFiltersToAlbum();

            var withPhotos = Students.Count(s => s.HasPhoto);
            TotalStudents = Students.Count.ToString();
            PhotoCount = withPhotos.ToString();
            StatusMessage = $"Loaded {Students.Count} students from Basic Page ({withPhotos} with photos)";
        }

        /// <summary>
        /// Replaces a picker's items with the given values, dropping blanks and case-insensitive
        /// duplicates.
        /// </summary>
        private static void SetCollection(ObservableCollection<string> target, IEnumerable<string> values)
        {
            target.Clear();
            // `Distinct` keeps the first spelling seen, so with "All" first and service values
            // before loaded values, "2B" from the service wins over "2b" from the data.
            foreach (var value in values.Where(v => !string.IsNullOrWhiteSpace(v)).Distinct(StringComparer.OrdinalIgnoreCase))
                target.Add(value);
        }

        /// <summary>
        /// Queries the API with the current pickers, rebuilds the cache and picker lists, records
        /// the query, then filters. The busy flag is reset even on failure.
        /// </summary>
        private async Task LoadStudentsAsync()
        {
            try
            {
                IsLoading = true;
                StatusMessage = "Loading students from student term API...";

                // Both lists are cleared before the call, so a failed load leaves an empty album
                // instead of stale rows under new filters.
                Students.Clear();
                _allStudents.Clear();

                // An "All" or blank year or term is sent as the service default, not left empty;
                // the API query is always scoped to one year and term, while the local filter may
                // still treat "All" as unfiltered.
                var year = string.IsNullOrWhiteSpace(SelectedYear) ||
                           SelectedYear.Equals("All", StringComparison.OrdinalIgnoreCase)
                    ? PickerDataService.DefaultYear
                    : SelectedYear!;

                var term = string.IsNullOrWhiteSpace(SelectedTerm) ||
                           SelectedTerm.Equals("All", StringComparison.OrdinalIgnoreCase)
                    ? PickerDataService.DefaultTerm
                    : SelectedTerm!;

                // Class "All" becomes an empty string, but stream "All" becomes null.
                // `_loadedStream` later stores null as empty so it matches `ApplyFilterAsync`,
                // which uses empty for both.
                var className = string.IsNullOrWhiteSpace(SelectedClass) ||
                                SelectedClass.Equals("All", StringComparison.OrdinalIgnoreCase)
                    ? string.Empty
                    : SelectedClass!;

                var stream = string.IsNullOrWhiteSpace(SelectedStream) ||
                             SelectedStream.Equals("All", StringComparison.OrdinalIgnoreCase)
                    ? null
                    : SelectedStream;

                // `StatusFilter` is normally non-blank because its setter maps blank to ACTIVE, so
                // a status is usually sent.
                var status = string.IsNullOrWhiteSpace(StatusFilter)
                    ? null
                    : StatusFilter;

                var apiRows = await _studentsApi.LoadStudentsAsync(
                    year: year,
                    term: term,
                    className: className,
                    stream: stream,
                    status: status);

                // Each API row is copied with nulls turned to empty strings. Categories are
                // grouped: anything whose upper-cased text contains "ART" becomes ARTS, otherwise
                // anything containing "SCI" becomes SCIENCES, and the rest are kept. "ART" is
                // tested first, so a value holding both words maps to ARTS.
                foreach (var s in apiRows)
                {
                    var displayRow = new StudentPhotoItem
                    {
                        StudentNumber = s.StudentNumber ?? string.Empty,
                        FirstName = s.FirstName ?? string.Empty,
                        LastName = s.LastName ?? string.Empty,
                        OtherName = s.OtherName ?? string.Empty,
                        Class = s.Class ?? string.Empty,
                        Stream = s.Stream ?? string.Empty,
                        AcademicYear = s.AcademicYear ?? string.Empty,
                        Term = s.Term ?? string.Empty,
                        Category = string.IsNullOrWhiteSpace(s.Category)
                            ? string.Empty
                            : s.Category.ToUpperInvariant().Contains("ART")
                                ? "ARTS"
                                : s.Category.ToUpperInvariant().Contains("SCI")
                                    ? "SCIENCES"
                                    : s.Category,


                        PhotoPath = ResolvePhotoPath(
                                    s.AcademicYear, s.Class, s.Stream,
                                    s.LastName, s.FirstName, s.OtherName)
                    };

                    _allStudents.Add(displayRow);
                }

                // These are recorded only after the rows arrive; a thrown call skips them, so the
                // next filter attempt retries the API.
                _loadedYear = year;
                _loadedTerm = term;
                _loadedClass = className;
                _loadedStream = stream ?? string.Empty;
                _loadedStatus = status ?? string.Empty;

                // Rebuilding the picker lists may reset selections that no longer exist, so it has
                // to run before `ApplyFiltersToAlbum` reads those selections.
                UpdateFilterOptionsFromLoadedData();

                // The status message counts photos across the whole cache, while `PhotoCount` set
                // inside the filter counts only the visible rows.
                ApplyFiltersToAlbum();

                var withPhotos = _allStudents.Count(s => s.HasPhoto);
                StatusMessage = $"Loaded {_allStudents.Count} students ({withPhotos} with photos)";
            }
            catch (Exception ex)
            {
                // Errors are shown both in the status bar and in a modal box, and the cleared
                // lists stay empty.
                StatusMessage = "Error: " + ex.Message;
                MessageBox.Show(
                    "Error loading students: " + ex.Message,
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Builds the query the pickers describe using the same "All" rules as `LoadStudentsAsync`,
        /// except that stream uses empty rather than null. It reloads from the API when that query
        /// differs from the last one and otherwise only re-filters the cache.
        /// </summary>
        private async Task ApplyFilterAsync()
        {
            var reqYear = string.IsNullOrWhiteSpace(SelectedYear) || SelectedYear.Equals("All", StringComparison.OrdinalIgnoreCase)
                ? PickerDataService.DefaultYear : SelectedYear!;
            var reqTerm = string.IsNullOrWhiteSpace(SelectedTerm) || SelectedTerm.Equals("All", StringComparison.OrdinalIgnoreCase)
                ? PickerDataService.DefaultTerm : SelectedTerm!;
            var reqClass = string.IsNullOrWhiteSpace(SelectedClass) || SelectedClass.Equals("All", StringComparison.OrdinalIgnoreCase)
                ? string.Empty : SelectedClass!;
            var reqStream = string.IsNullOrWhiteSpace(SelectedStream) || SelectedStream.Equals("All", StringComparison.OrdinalIgnoreCase)
                ? string.Empty : SelectedStream!;
            // An empty cache or any mismatch forces a reload. For example, if Senior One was
            // loaded and Senior Two is picked, `reqClass` differs from `_loadedClass` and the API
            // is called; changing only category or search keeps the cache.
            var reqStatus = string.IsNullOrWhiteSpace(StatusFilter) ? string.Empty : StatusFilter;

            if (_allStudents.Count == 0 ||
                !string.Equals(_loadedYear, reqYear, StringComparison.OrdinalIgnoreCase) ||
                !string.Equals(_loadedTerm, reqTerm, StringComparison.OrdinalIgnoreCase) ||
                !string.Equals(_loadedClass, reqClass, StringComparison.OrdinalIgnoreCase) ||
                !string.Equals(_loadedStream, reqStream, StringComparison.OrdinalIgnoreCase) ||
                !string.Equals(_loadedStatus, reqStatus, StringComparison.OrdinalIgnoreCase))
            {
                await LoadStudentsAsync();
                return;
            }

            // The local path still toggles `IsLoading` so bound busy indicators behave the same as
            // on a reload; `finally` ensures it is cleared.
            IsLoading = true;
            try
            {
                ApplyFiltersToAlbum();
                StatusMessage = $"Showing {Students.Count} students ({PhotoCount} photos available)";
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Chains the search and picker conditions lazily over the cache, then sorts by last name
        /// and first name and copies the result into `Students`. Blank or "All" (any case) skips a
        /// condition.
        /// </summary>
        private void ApplyFiltersToAlbum()
        {
            IEnumerable<StudentPhotoItem> filtered = _allStudents;

            // The trimmed term is matched as a case-insensitive substring of the student number or
            // any of the three name parts, so "ann" matches a first name "Joanne".
            if (!string.IsNullOrWhiteSpace(SearchTerm))
            {
                var term = SearchTerm.Trim();
                filtered = filtered.Where(s =>
                    s.StudentNumber.Contains(term, StringComparison.OrdinalIgnoreCase) ||
                    s.FirstName.Contains(term, StringComparison.OrdinalIgnoreCase) ||
                    s.LastName.Contains(term, StringComparison.OrdinalIgnoreCase) ||
                    s.OtherName.Contains(term, StringComparison.OrdinalIgnoreCase));
            }

            // Year and term filter locally as well, so rows whose year or term differs from the
            // picker are hidden even if the API returned them.
            if (!string.IsNullOrWhiteSpace(SelectedYear) && !SelectedYear.Equals("All", StringComparison.OrdinalIgnoreCase))
                filtered = filtered.Where(s => string.Equals(s.AcademicYear, SelectedYear, StringComparison.OrdinalIgnoreCase));

            if (!string.IsNullOrWhiteSpace(SelectedTerm) && !SelectedTerm.Equals("All", StringComparison.OrdinalIgnoreCase))
                filtered = filtered.Where(s => string.Equals(s.Term, SelectedTerm, StringComparison.OrdinalIgnoreCase));

            if (!string.IsNullOrWhiteSpace(SelectedClass) && !SelectedClass.Equals("All", StringComparison.OrdinalIgnoreCase))
                filtered = filtered.Where(s => string.Equals(s.Class, SelectedClass, StringComparison.OrdinalIgnoreCase));

            if (!string.IsNullOrWhiteSpace(SelectedStream) && !SelectedStream.Equals("All", StringComparison.OrdinalIgnoreCase))
                filtered = filtered.Where(s => string.Equals(s.Stream, SelectedStream, StringComparison.OrdinalIgnoreCase));

            if (!string.IsNullOrWhiteSpace(SelectedCategory) && !SelectedCategory.Equals("All", StringComparison.OrdinalIgnoreCase))
                filtered = filtered.Where(s => string.Equals(s.Category, SelectedCategory, StringComparison.OrdinalIgnoreCase));

            // Applied last. It depends on `HasPhoto` as computed when each row was built, not on a
            // new disk check.
            if (ShowMissingPhotosOnly)
                filtered = filtered.Where(s => !s.HasPhoto);

            // The list is materialized before `Students` is cleared, so the lazy `Where` chain is
            // evaluated once over the cache.
            var sorted = filtered
                .OrderBy(s => s.LastName)
                .ThenBy(s => s.FirstName)
                .ToList();

            Students.Clear();
            foreach (var student in sorted)
            {
                Students.Add(student);
            }

            TotalStudents = Students.Count.ToString();
            PhotoCount = Students.Count(s => s.HasPhoto).ToString();
        }

        /// <summary>
        /// Merges the service's picker values with the distinct values found in the loaded rows,
        /// rebuilds each picker with "All" first, then resets any selection that no longer appears
        /// in its list.
        /// </summary>
        private void UpdateFilterOptionsFromLoadedData()
        {
            // Years are sorted in descending string order so the latest shows first; terms,
            // classes, streams and categories are sorted ascending.
            var years = PickerDataService.Years.Where(y => !string.IsNullOrWhiteSpace(y))
                .Concat(_allStudents.Select(s => s.AcademicYear))
                .Where(y => !string.IsNullOrWhiteSpace(y))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderByDescending(y => y)
                .ToList();

            var terms = PickerDataService.Terms.Where(t => !string.IsNullOrWhiteSpace(t))
                .Concat(_allStudents.Select(s => s.Term))
                .Where(t => !string.IsNullOrWhiteSpace(t))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(t => t)
                .ToList();

            var classes = PickerDataService.Classes.Where(c => !string.IsNullOrWhiteSpace(c))
                .Concat(_allStudents.Select(s => s.Class))
                .Where(c => !string.IsNullOrWhiteSpace(c))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(c => c)
                .ToList();

            var streams = PickerDataService.Streams.Where(s => !string.IsNullOrWhiteSpace(s))
                .Concat(_allStudents.Select(s => s.Stream))
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(s => s)
                .ToList();

            var categories = PickerDataService.Categories.Where(c => !string.IsNullOrWhiteSpace(c))
                .Concat(_allStudents.Select(s => s.Category))
                .Where(c => !string.IsNullOrWhiteSpace(c))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(c => c)
                .ToList();

            // `SetCollection` de-duplicates again after "All" is added, so a data value spelled
            // "all" collapses into the leading "All".
            SetCollection(AcademicYears, new[] { "All" }.Concat(years));
            SetCollection(Terms, new[] { "All" }.Concat(terms));
            SetCollection(Classes, new[] { "All" }.Concat(classes));
            SetCollection(Streams, new[] { "All" }.Concat(streams));
            SetCollection(Categories, new[] { "All" }.Concat(categories));

            // The list check uses exact, case-sensitive `Contains`, so a selection differing only
            // in case from a list entry is treated as missing and reset to the default or "All".
            if (this.SelectedYear == null || !AcademicYears.Contains(this.SelectedYear))
            {
                this.SelectedYear = !string.IsNullOrWhiteSpace(PickerDataService.DefaultYear) && AcademicYears.Contains(PickerDataService.DefaultYear)
                    ? PickerDataService.DefaultYear
                    : "All";
            }

            if (this.SelectedTerm == null || !Terms.Contains(this.SelectedTerm))
            {
                this.SelectedTerm = !string.IsNullOrWhiteSpace(PickerDataService.DefaultTerm) && Terms.Contains(PickerDataService.DefaultTerm)
                    ? PickerDataService.DefaultTerm
                    : "All";
            }

            // Class, stream and category fall back to "All" rather than to a service default.
            if (this.SelectedClass == null || !Classes.Contains(this.SelectedClass))
                this.SelectedClass = "All";

            if (this.SelectedStream == null || !Streams.Contains(this.SelectedStream))
                this.SelectedStream = "All";

            if (this.SelectedCategory == null || !Categories.Contains(this.SelectedCategory))
                this.SelectedCategory = "All";
        }

        /// <summary>
        /// Writes the rows currently in `Students` to a PDF chosen through a save dialog, with up
        /// to 30 cards per page. Grid size, card size and fonts shrink as the page fills.
        /// </summary>
        private async Task ExportPdfAsync()
        {
            // Yields once so the command returns before the dialog opens; when started from the UI
            // thread, the rest resumes on that thread, where the dialog and message boxes must
            // run.
            await Task.Yield();

            try
            {
                // An empty filtered list stops the export before any dialog opens.
                if (Students.Count == 0)
                {
                    MessageBox.Show(
                        "No students available to export.",
                        "Export PDF",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    return;
                }

                // The suggested file name carries the current date as yyyyMMdd; cancelling the
                // dialog ends the export quietly.
                var saveDialog = new SaveFileDialog
                {
                    Filter = "PDF Files (*.pdf)|*.pdf",
                    DefaultExt = ".pdf",
                    FileName = $"Student_Photo_Album_{DateTime.Now:yyyyMMdd}.pdf"
                };

                if (saveDialog.ShowDialog() != true)
                    return;

                // A snapshot is taken so the document and the summary use the same rows even if
                // `Students` is rebuilt later.
                var exportRows = Students.ToList();

                const int studentsPerPage = 30;
                // Page count by ceiling division: 65 rows gives 65 / 30 = 2.17, rounded up to 3
                // pages, holding 30, 30 and 5 cards.
                var totalPages = (int)Math.Ceiling(exportRows.Count / (double)studentsPerPage);

                StatusMessage = $"Generating PDF: {totalPages} page(s) with {exportRows.Count} students...";

                var document = QuestPDF.Fluent.Document.Create(container =>
                {
                    // Rows are grouped by index / 30, so group 0 holds indexes 0–29 and group 1
                    // holds 30–59; each group becomes one page, and `Key + 1` is its page number.
                    var studentPages = exportRows
                        .Select((student, index) => new { student, index })
                        .GroupBy(x => x.index / studentsPerPage);

                    foreach (var pageGroup in studentPages)
                    {
                        var pageNumber = pageGroup.Key + 1;
                        var pageStudents = pageGroup.Select(x => x.student).ToList();

                        var pageRowCount = pageStudents.Count;

                        // Columns are the smallest n from 2 to 6 with n × n at least the row
                        // count: 5 cards give 3 columns, 17 give 5, and a full page of 30 uses 6
                        // columns over 5 rows.
                        var dynamicColumns = pageRowCount <= 4 ? 2
                            : pageRowCount <= 9 ? 3
                            : pageRowCount <= 16 ? 4
                            : pageRowCount <= 25 ? 5
                            : 6;

                        // Card height, photo height and both font sizes use the same row-count
                        // bands, so fewer cards on a page, such as the 5 on a last page, are drawn
                        // larger: 155-point cards with 105-point photos.
                        var cardHeight = pageRowCount <= 4 ? 210f
                            : pageRowCount <= 9 ? 155f
                            : pageRowCount <= 16 ? 118f
                            : pageRowCount <= 25 ? 96f
                            : 82f;

                        var photoHeight = pageRowCount <= 4 ? 145f
                            : pageRowCount <= 9 ? 105f
                            : pageRowCount <= 16 ? 75f
                            : pageRowCount <= 25 ? 60f
                            : 46f;

                        var nameFont = pageRowCount <= 9 ? 8f
                            : pageRowCount <= 16 ? 7f
                            : pageRowCount <= 25 ? 6f
                            : 5.5f;

                        var numberFont = pageRowCount <= 9 ? 7f
                            : pageRowCount <= 16 ? 6f
                            : pageRowCount <= 25 ? 5.5f
                            : 4.8f;

                        // These counts cover only this page and feed the header; the message box
                        // after export reports totals across all pages.
                        var pagePhotoCount = pageStudents.Count(s => s.HasPhoto);
                        var pageMissingCount = pageStudents.Count - pagePhotoCount;

                        container.Page(page =>
                        {
                            // A4 portrait with 18-point margins; the default 8-point text style is
                            // overridden per item below.
                            page.Size(PageSizes.A4.Portrait());
                            page.Margin(18);
                            page.DefaultTextStyle(x => x.FontFamily("Segoe UI").FontSize(8));

                            page.Header().Column(col =>
                            {
                                col.Item().Row(row =>
                                {
                                    row.RelativeItem().Column(c =>
                                    {
                                        c.Item().Text("STUDENT PHOTO ALBUM")
                                            .FontSize(18)
                                            .Bold()
                                            .FontColor(Colors.Blue.Darken3);

                                        c.Item().Text("Generated Report")
                                            .FontSize(10)
                                            .FontColor(Colors.Grey.Darken1);
                                    });

                                    row.RelativeItem().AlignRight().Column(c =>
                                    {
                                        // `totalPages` is fixed before the document is built, so
                                        // every header shows the same "of N".
                                        c.Item().AlignRight().Text($"Page {pageNumber} of {totalPages}")
                                            .FontSize(10)
                                            .Bold()
                                            .FontColor(Colors.Grey.Darken3);

                                        c.Item().AlignRight().PaddingTop(3).Text($"Generated: {DateTime.Now:dd-MMM-yyyy HH:mm}")
                                            .FontSize(8)
                                            .FontColor(Colors.Grey.Darken1);
                                    });
                                });

                                col.Item().PaddingTop(8).Row(row =>
                                {
                                    row.RelativeItem().Text("Class/Level: " + GetFilterDescription())
                                        .FontSize(8)
                                        .FontColor(Colors.Grey.Darken1);

                                    // The count text turns orange when any card on the page lacks
                                    // a photo and green otherwise.
                                    row.RelativeItem().AlignRight().Text($"Total: {pageStudents.Count}  |  With Photos: {pagePhotoCount}  |  Missing: {pageMissingCount}")
                                        .FontSize(8)
                                        .SemiBold()
                                        .FontColor(pageMissingCount > 0 ? Colors.Orange.Darken2 : Colors.Green.Darken2);
                                });

                                col.Item().PaddingTop(6).LineHorizontal(1).LineColor(Colors.Blue.Lighten2);
                            });

                            page.Content().PaddingTop(10).Table(table =>
                            {
                                table.ColumnsDefinition(columnsDef =>
                                {
                                    // Equal relative columns split the page width evenly; the
                                    // table then fills cells left to right and wraps to a new row
                                    // after `dynamicColumns` cells.
                                    for (int i = 0; i < dynamicColumns; i++)
                                        columnsDef.RelativeColumn();
                                });

                                // One padded cell per student. The border is blue when the row has
                                // a photo and grey when it does not.
                                foreach (var student in pageStudents)
                                {
                                    table.Cell().Padding(4).Element(cell =>
                                    {
                                        cell
                                            .Height(cardHeight)
                                            .Border(0.8f)
                                            .BorderColor(student.HasPhoto ? Colors.Blue.Lighten2 : Colors.Grey.Lighten2)
                                            .Background(Colors.White)
                                            .Padding(5)
                                            .Column(card =>
                                            {
                                                card.Item()
                                                    .Height(photoHeight)
                                                    .Background(Colors.Grey.Lighten5)
                                                    .Border(0.5f)
                                                    .BorderColor(Colors.Grey.Lighten3)
                                                    .AlignCenter()
                                                    .AlignMiddle()
                                                    .Element(img =>
                                                    {
                                                        // The image is drawn only when the row has a photo
                                                        // and the stored path still exists on disk, which
                                                        // covers files removed after loading.
                                                        if (student.HasPhoto &&
                                                            !string.IsNullOrWhiteSpace(student.PhotoPath) &&
                                                            File.Exists(student.PhotoPath))
                                                        {
                                                            try
                                                            {
                                                                // If adding the image throws while the cell is
                                                                // built, the cell shows an error label instead of
                                                                // aborting the whole export.
                                                                img.Image(student.PhotoPath).FitArea();
                                                            }
                                                            catch
                                                            {
                                                                img.Text("PHOTO ERROR")
                                                                    .FontSize(6)
                                                                    .FontColor(Colors.Red.Darken2);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Rows without a usable photo get a two-line
                                                            // placeholder, so every card keeps the same height.
                                                            img.Column(no =>
                                                            {
                                                                no.Item().AlignCenter().Text("NO PHOTO")
                                                                    .FontSize(7)
                                                                    .SemiBold()
                                                                    .FontColor(Colors.Grey.Darken1);

                                                                no.Item().AlignCenter().Text("Missing student image")
                                                                    .FontSize(5)
                                                                    .FontColor(Colors.Grey.Darken2);
                                                            });
                                                        }
                                                    });

                                                card.Item().PaddingTop(4)
                                                    .AlignCenter()
                                                    .Text(student.DisplayName)
                                                    .SemiBold()
                                                    .FontSize(nameFont)
                                                    .FontColor(Colors.Grey.Darken4);

                                                card.Item()
                                                    .AlignCenter()
                                                    .Text(student.StudentNumber)
                                                    .FontSize(numberFont)
                                                    .FontColor(Colors.Blue.Darken2);

                                                // Class and stream are joined with a space and
                                                // trimmed, so a missing stream leaves no trailing
                                                // space.
                                                card.Item()
                                                    .AlignCenter()
                                                    .Text($"{student.Class} {student.Stream}".Trim())
                                                    .FontSize(numberFont)
                                                    .FontColor(Colors.Grey.Darken1);
                                            });
                                    });
                                }
                            });

                            page.Footer().Column(col =>
                            {
                                col.Item().LineHorizontal(1).LineColor(Colors.Blue.Lighten2);

                                col.Item().PaddingTop(4).Row(row =>
                                {
                                    row.RelativeItem().Text(GetFilterDescription())
                                        .FontSize(7)
                                        .FontColor(Colors.Grey.Darken1);

                                    row.RelativeItem().AlignRight().Text($"SchoolEasy • Bririrel Systems © {DateTime.Now:yyyy}")
                                        .FontSize(6)
                                        .FontColor(Colors.Grey.Darken1);
                                });
                            });
                        });
                    }
                });

                // Generation writes the file; an I/O or rendering failure goes to the catch below,
                // and the status message and summary box are then skipped.
                document.GeneratePdf(saveDialog.FileName);

                StatusMessage = $"PDF exported successfully: {Path.GetFileName(saveDialog.FileName)}";

                // The summary counts photos and missing images across the whole snapshot, not per
                // page.
                MessageBox.Show(
                    $"Photo album PDF exported successfully!\n\n" +
                    $"Pages: {totalPages}\n" +
                    $"Students: {exportRows.Count}\n" +
                    $"Photos: {exportRows.Count(s => s.HasPhoto)}\n" +
                    $"Missing: {exportRows.Count(s => !s.HasPhoto)}\n\n" +
                    $"File: {saveDialog.FileName}",
                    "Export PDF",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                StatusMessage = "PDF export failed: " + ex.Message;
                MessageBox.Show(
                    "Failed to export PDF:\n\n" + ex.Message,
                    "Export PDF",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Draws a single fixed-size card: 100 points tall with a 70-point photo area, a name, a
        /// number and a class line. Image load errors are written to debug output and a placeholder
        /// is shown in their place.
        /// </summary>
        private static void CreateStudentCard(QuestPDF.Infrastructure.IContainer container, StudentPhotoItem student)
        {
            container
                .Height(100)
                .Border(0.5f)
                .BorderColor(Colors.Grey.Lighten2)
                .Padding(4)
                .Column(card =>
            {
                // The photo is shown only when `HasPhoto` is set and the file still exists;
                // otherwise a "NO PHOTO" label fills the area.
                card.Item()
                    .Height(70)
                    .Background(Colors.Transparent)
                    .AlignCenter()
                    .AlignMiddle()
                    .Element(imgContainer =>
                    {
                        if (student.HasPhoto &&
                            !string.IsNullOrWhiteSpace(student.PhotoPath) &&
                            File.Exists(student.PhotoPath))
                        {
                            try
                            {
                                imgContainer.Image(student.PhotoPath)
                                    .FitArea();
                            }
                            catch (Exception ex)
                            {
                                imgContainer.Text("Error loading photo")
                                    .FontSize(6).FontColor(Colors.Red.Medium);
                                // The error goes only to the debugger's output window; the card
                                // still renders with the error label.
                                System.Diagnostics.Debug.WriteLine($"Image error: {ex.Message}");
                            }
                        }
                        else
                        {
                            imgContainer.Text("📷 NO PHOTO")
                                .FontSize(6).FontColor(Colors.Grey.Darken1);
                        }
                    });

                card.Item().PaddingTop(4)
                    .Text(student.DisplayName)
                    .SemiBold().FontSize(7).LineHeight(1.1f);

                card.Item().Text(student.StudentNumber)
                    .FontSize(6).FontColor(Colors.Grey.Darken1);

                card.Item().Text($"{student.Class} {student.Stream}".Trim())
                    .FontSize(6).FontColor(Colors.Grey.Darken1);
            });
        }

        /// <summary>
        /// Builds the filter caption used in the PDF header and footer from the current properties,
        /// joining active parts with " • ", or "All Students" when none apply.
        /// </summary>
        private string GetFilterDescription()
        {
            var filters = new List<string>();
            if (!string.IsNullOrWhiteSpace(SearchTerm))
                filters.Add($"Search: '{SearchTerm}'");
            // These checks compare with "All" case-sensitively, so only the exact text "All" is
            // left out of the caption.
            if (!string.IsNullOrWhiteSpace(SelectedYear) && SelectedYear != "All")
                filters.Add($"Year: {SelectedYear}");
            if (!string.IsNullOrWhiteSpace(SelectedTerm) && SelectedTerm != "All")
                filters.Add($"Term: {SelectedTerm}");
            if (!string.IsNullOrWhiteSpace(SelectedClass) && SelectedClass != "All")
                filters.Add($"Class: {SelectedClass}");
            if (!string.IsNullOrWhiteSpace(SelectedStream) && SelectedStream != "All")
                filters.Add($"Stream: {SelectedStream}");
            if (!string.IsNullOrWhiteSpace(SelectedCategory) && SelectedCategory != "All")
                filters.Add($"Category: {SelectedCategory}");
            // Status appears only when it is not ACTIVE, so the default active album reads as "All
            // Students".
            if (StatusFilter != "ACTIVE")
                filters.Add($"Status: {StatusFilter}");

            return filters.Count == 0 ? "All Students" : string.Join(" • ", filters);
        }

        /// <summary>
        /// Finds a photo file for one student by class folder and name. It tries exact file names
        /// first, then a looser scan that ignores case and punctuation, and returns an empty string
        /// when nothing matches.
        /// </summary>
        private static string ResolvePhotoPath(
            string? academicYear,
            string? className,
            string? streamName,
            string? lastName,
            string? firstName,
            string? otherName)
        {
            // Keeps only letters and digits, upper-cased, so "O'Neil-Ann" and "ONEIL ANN" both
            // become "ONEILANN" and compare equal.
            string NormalizeForCompare(string value)
                => new string(value.Where(char.IsLetterOrDigit).Select(char.ToUpperInvariant).ToArray());

            var folderClass = NormalizeClassFolderName(className);
            // The year token is the first segment before '/', '-' or '\', so "A/B" gives "A". A
            // null or empty year gives an empty token, and the year folder is skipped.
            var yearToken = academicYear?
                .Split('/', '-', '\\')
                .FirstOrDefault()?
                .Trim() ?? "";

            // The year-specific folder is tried before the class folder at the root. `Distinct`
            // removes a repeat if both resolve to the same path.
            var candidateFolders = new List<string>();

            if (!string.IsNullOrWhiteSpace(yearToken))
                candidateFolders.Add(Path.Combine(PhotoBasePath, yearToken, folderClass));

            candidateFolders.Add(Path.Combine(PhotoBasePath, folderClass));

            // Folders are searched in order and the first match wins, so a photo in the year
            // folder hides one with the same name in the root class folder.
            foreach (var classFolder in candidateFolders.Distinct(StringComparer.OrdinalIgnoreCase))
            {
                if (!Directory.Exists(classFolder))
                    continue;

                // Name parts are trimmed and upper-cased; null or blank parts become empty and
                // drop out of the candidate names below.
                var nameToken = NormalizeToken(lastName);
                var firstToken = NormalizeToken(firstName);
                var otherToken = NormalizeToken(otherName);

                var baseCandidates = new List<string>();

                // With last name L, first name F and other name O, the candidate order is "L F",
                // "F L", "L F O", "F O L", "L O F", "F L O", then "L" alone and "F" alone, so
                // two-part names are preferred over three-part names and bare single names come
                // last.
                if (!string.IsNullOrWhiteSpace(firstToken) && !string.IsNullOrWhiteSpace(nameToken))
                {
                    baseCandidates.Add($"{nameToken} {firstToken}");
                    baseCandidates.Add($"{firstToken} {nameToken}");
                }

                // The three-part forms are added only when all three parts exist, so a student
                // with no other name never produces a name with a doubled space.
                if (!string.IsNullOrWhiteSpace(firstToken) &&
                    !string.IsNullOrWhiteSpace(otherToken) &&
                    !string.IsNullOrWhiteSpace(nameToken))
                {
                    baseCandidates.Add($"{nameToken} {firstToken} {otherToken}");
                    baseCandidates.Add($"{firstToken} {otherToken} {nameToken}");
                    baseCandidates.Add($"{nameToken} {otherToken} {firstToken}");
                    baseCandidates.Add($"{firstToken} {nameToken} {otherToken}");
                }

                // Single-name fallbacks can match another student with the same surname or first
                // name in the same folder, because the first hit is returned.
                if (!string.IsNullOrWhiteSpace(nameToken))
                    baseCandidates.Add(nameToken);

                if (!string.IsNullOrWhiteSpace(firstToken))
                    baseCandidates.Add(firstToken);

                // For each candidate, the extensions are tried in a fixed order: .PNG, .png, .JPG,
                // .jpg, .JPEG, then .jpeg.
                foreach (var fileBase in baseCandidates.Distinct(StringComparer.OrdinalIgnoreCase))
                {
                    var pngPath = Path.Combine(classFolder, fileBase + ".PNG");
                    if (File.Exists(pngPath)) return pngPath;

                    pngPath = Path.Combine(classFolder, fileBase + ".png");
                    if (File.Exists(pngPath)) return pngPath;

                    var jpgPath = Path.Combine(classFolder, fileBase + ".JPG");
                    if (File.Exists(jpgPath)) return jpgPath;

                    jpgPath = Path.Combine(classFolder, fileBase + ".jpg");
                    if (File.Exists(jpgPath)) return jpgPath;

                    var jpegPath = Path.Combine(classFolder, fileBase + ".JPEG");
                    if (File.Exists(jpegPath)) return jpegPath;

                    jpegPath = Path.Combine(classFolder, fileBase + ".jpeg");
                    if (File.Exists(jpegPath)) return jpegPath;
                }

                // Builds letters-and-digits keys for the loose pass, so a file named "l_f.JPG"
                // matches the candidate "L F" once both reduce to "LF".
                var comparableBases = baseCandidates
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .Select(NormalizeForCompare)
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();

                // This scans every file in the folder; only PNG, JPG and JPEG extensions, compared
                // in upper case, are considered. When several files share a key, the one
                // enumerated first wins, and enumeration order is not defined.
                foreach (var file in Directory.EnumerateFiles(classFolder, "*.*"))
                {
                    var ext = Path.GetExtension(file).ToUpperInvariant();
                    if (ext != ".PNG" && ext != ".JPG" && ext != ".JPEG")
                        continue;

                    var fileNameNoExt = Path.GetFileNameWithoutExtension(file);
                    var comparable = NormalizeForCompare(fileNameNoExt);

                    // `Contains` here compares the normalized keys exactly, and both sides are
                    // already upper-case.
                    if (comparableBases.Contains(comparable))
                        return file;
                }
            }

            // An empty string means no match in any candidate folder; rows store it as their photo
            // path.
            return string.Empty;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// `CallerMemberName` supplies the calling property's name, so setters can call this
        /// without arguments; derived properties such as `IsInactiveSelected` are passed by name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }



        // ================= STATIC HELPERS =================
        internal static string NormalizeToken(string? value,
                                                     string fallback = "")
        {
            // Blank or null input returns the fallback, empty by default; anything else is trimmed
            // and upper-cased, so " ann " becomes "ANN".
            if (string.IsNullOrWhiteSpace(value))
                return fallback;
            return value.Trim().ToUpperInvariant();
        }


        /// <summary>
        /// Maps the short and numbered forms of the six senior classes to their spelled-out folder
        /// names. For example, " s.3 " trims and upper-cases to "S.3" and maps to "SENIOR THREE".
        /// </summary>
        internal static string NormalizeClassFolderName(string? source)
        {
            var normalized = source?.Trim().ToUpperInvariant() ?? string.Empty;

            // Any other class keeps its trimmed upper-case form, and a blank class maps to
            // "GENERAL", so every student gets some folder name to search.
            return normalized switch
            {
                "S.1" or "S1" or "SENIOR 1" or "SENIOR ONE" => "SENIOR ONE",
                "S.2" or "S2" or "SENIOR 2" or "SENIOR TWO" => "SENIOR TWO",
                "S.3" or "S3" or "SENIOR 3" or "SENIOR THREE" => "SENIOR THREE",
                "S.4" or "S4" or "SENIOR 4" or "SENIOR FOUR" => "SENIOR FOUR",
                "S.5" or "S5" or "SENIOR 5" or "SENIOR FIVE" => "SENIOR FIVE",
                "S.6" or "S6" or "SENIOR 6" or "SENIOR SIX" => "SENIOR SIX",
                _ => string.IsNullOrWhiteSpace(normalized) ? "GENERAL" : normalized
            };
        }

        /// <summary>
        /// Turns a value into a compact token: trimmed, upper-cased, both slash kinds changed to
        /// '-', and all spaces removed, so "s 1/a" becomes "S1-A"; blank input gives an empty
        /// string.
        /// </summary>
        internal static string NormalizePhotoToken(string? source)
        {
            if (string.IsNullOrWhiteSpace(source))
                return string.Empty;

            // Slashes are replaced before spaces are removed, so "A / B" becomes "A-B" rather than
            // keeping a path separator.
            return source
                .Trim()
                .ToUpperInvariant()
                .Replace("\\", "-")
                .Replace("/", "-")
                .Replace(" ", string.Empty);
        }

    }
}
