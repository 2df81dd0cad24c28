/*
 * Loads student records for a chosen year, term, class, stream and status through
 * StudentsApiClient, keeps them in a private master list, and shows a sorted, filtered copy in
 * Students for a photo album screen. Each record is paired with an image file found on local disk
 * by class folder and several arrangements of the student's names. Applying a filter goes back to
 * the API only when a server-side criterion differs from the last load; otherwise it refilters the
 * master list in memory, which also covers the search text and category. The filter option lists
 * start from PickerDataService and are widened with values found in the loaded data. Export
 * renders the currently shown students into a QuestPDF document with 30 cards per A4 page, saved
 * where the user chooses.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using DradebexWpf068.DTOs;
using DradebexWpf068.Pages.Enrollment;
using DradebexWpf068.Pages.SchoolSetup;
using DradebexWpf068.Services;

namespace DradebexWpf068.ViewModels
{
    /// <summary>
    /// Every property setter raises PropertyChanged even when the value is unchanged, except
    /// StatusFilter, which returns early on an equal normalized value.
    /// </summary>
    public class StudentPhotosViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Root folder for the photo lookup; ResolvePhotoPath appends a normalized class folder, so
        /// class "S.1" is looked up under D:\SCHOOLEASY_PHOTOS\SENIOR ONE.
        /// </summary>
        private const string PhotoBasePath = @"D:\SCHOOLEASY_PHOTOS";
        /// <summary>
        /// Created once in the constructor through CreateDefault; only LoadStudentsAsync calls it.
        /// </summary>
        private readonly StudentsApiClient _studentsApi;

        /// <summary>
        /// Supplies the base option lists and the default year and term, used when filters are
        /// initialized, when "All" year or term is mapped for a load, and when options are rebuilt
        /// after a load.
        /// </summary>
        public PickerDataService PickerDataService { get; } = new();

        // ==================== FILTER OPTIONS ====================

        public ObservableCollection<string> AcademicYears { get; } = new();
        /// <summary>
        /// The option lists are cleared and refilled in place by SetCollection, so bindings keep
        /// the same instances; apart from StatusOptions, each has "All" as its first entry.
        /// </summary>
        public ObservableCollection<string> Classes { get; } = new();
        public ObservableCollection<string> Streams { get; } = new();
        public ObservableCollection<string> Categories { get; } = new();
        public ObservableCollection<string> Terms { get; } = new();
        public ObservableCollection<string> StatusOptions { get; } = new();
        /// <summary>
        /// Visible subset of _allStudents after search and filters, sorted by name; rebuilt only by
        /// ApplyFiltersToAlbum, and it is what the PDF export reads.
        /// </summary>
        public ObservableCollection<StudentPhotoItem> Students { get; } = new();

        // ==================== SELECTED FILTERS ====================

        private string _selectedYear = string.Empty;
        /// <summary>
        /// "All" means no in-memory year filter, but for an API load it is replaced by the picker's
        /// default year, so choosing "All" does not load every year.
        /// </summary>
        public string SelectedYear
        {
            get => _selectedYear;
            set
            {
                _selectedYear = value;
                OnPropertyChanged(nameof(SelectedYear));
            }
        }

        private string _selectedTerm = string.Empty;
        public string SelectedTerm
        {
            get => _selectedTerm;
            set
            {
                _selectedTerm = value;
                OnPropertyChanged(nameof(SelectedTerm));
            }
        }

        private string _selectedClass = string.Empty;
        public string SelectedClass
        {
            get => _selectedClass;
            set
            {
                _selectedClass = value;
                OnPropertyChanged(nameof(SelectedClass));
            }
        }

        private string _selectedStream = string.Empty;
        public string SelectedStream
        {
            get => _selectedStream;
            set
            {
                _selectedStream = value;
                OnPropertyChanged(nameof(SelectedStream));
            }
        }

        private string _selectedCategory = string.Empty;
        public string SelectedCategory
        {
            get => _selectedCategory;
            set
            {
                _selectedCategory = value;
                OnPropertyChanged(nameof(SelectedCategory));
            }
        }

        private string _statusFilter = "ACTIVE";
        public string StatusFilter
        {
            get => _statusFilter;
            set
            {
                // Null or blank becomes "ACTIVE", and anything else is trimmed and upper-cased, so
                // " inactive " is stored as "INACTIVE"; the equality check then skips
                // notifications when nothing changed.
                var normalized = string.IsNullOrWhiteSpace(value) ? "ACTIVE" : value.Trim().ToUpperInvariant();
                if (_statusFilter == normalized) return;
                _statusFilter = normalized;
                OnPropertyChanged(nameof(StatusFilter));
                // IsInactiveSelected is derived from StatusFilter, so its change is raised here as
                // well.
                OnPropertyChanged(nameof(IsInactiveSelected));
            }
        }

        /// <summary>
        /// Boolean view of StatusFilter for a toggle; only "INACTIVE" reads as true, and setting
        /// false always restores "ACTIVE".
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
            set
            {
                // Null is stored as empty so the search filter and the filter description can
                // treat the value as a string.
                _searchTerm = value ?? string.Empty;
                OnPropertyChanged(nameof(SearchTerm));
            }
        }

        // ==================== STATUS ====================

        private string _loadedYear = string.Empty;
        /// <summary>
        /// These record the server-side criteria of the last successful load, with stream and
        /// status kept as empty strings rather than null, so ApplyFilterAsync can compare them with
        /// its own mapping to decide whether to reload.
        /// </summary>
        private string _loadedTerm = string.Empty;
        private string _loadedClass = string.Empty;
        private string _loadedStream = string.Empty;
        private string _loadedStatus = string.Empty;

        private string _statusMessage = "Ready";
        public string StatusMessage
        {
            get => _statusMessage;
            set
            {
                _statusMessage = value;
                OnPropertyChanged(nameof(StatusMessage));
            }
        }

        /// <summary>
        /// Text count of visible students with a photo, set at the end of ApplyFiltersToAlbum.
        /// </summary>
        private string _photoCount = "0";
        public string PhotoCount
        {
            get => _photoCount;
            set
            {
                _photoCount = value;
                OnPropertyChanged(nameof(PhotoCount));
            }
        }

        private bool _isLoading;
        /// <summary>
        /// True while a load or an in-memory refilter runs; both paths reset it in a finally block.
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        // ==================== COMMANDS ====================

        public ICommand LoadPhotosCommand { get; }
        public ICommand ApplyFilterCommand { get; }
        /// <summary>
        /// Search shares the filter command, so searching follows the same reload-or-refilter
        /// decision.
        /// </summary>
        public ICommand SearchCommand => ApplyFilterCommand;
        public ICommand ExportPdfCommand { get; }

        // ==================== CONSTRUCTOR ====================

        public StudentPhotosViewModel()
        {
            _studentsApi = StudentsApiClient.CreateDefault();
            // The lambdas await the private methods; LoadStudentsAsync and ExportPdfAsync catch
            // their own exceptions and report them in StatusMessage and a message box.
            LoadPhotosCommand = new RelayCommand(async () => await LoadStudentsAsync());
            ApplyFilterCommand = new RelayCommand(async () => await ApplyFilterAsync());
            ExportPdfCommand = new RelayCommand(async () => await ExportPdfAsync());
            
            // Only fills the option lists and selections; no data is fetched, so Students stays
            // empty until a command runs.
            InitializeFilters();
        }

        /// <summary>
        /// Master list from the last load, cleared at the start of every load; Students is always
        /// rebuilt from it.
        /// </summary>
        private readonly List<StudentPhotoItem> _allStudents = new();
        private void InitializeFilters()
        {
            // Each list gets "All" followed by the picker's non-blank values, and SetCollection
            // removes case-insensitive duplicates.
            SetCollection(AcademicYears, new[] { "All" }.Concat(PickerDataService.Years.Where(y => !string.IsNullOrWhiteSpace(y))));
            SetCollection(Terms, new[] { "All" }.Concat(PickerDataService.Terms.Where(t => !string.IsNullOrWhiteSpace(t))));
            SetCollection(Classes, new[] { "All" }.Concat(PickerDataService.Classes.Where(c => !string.IsNullOrWhiteSpace(c))));
            SetCollection(Streams, new[] { "All" }.Concat(PickerDataService.Streams.Where(s => !string.IsNullOrWhiteSpace(s))));
            SetCollection(Categories, new[] { "All" }.Concat(PickerDataService.Categories.Where(c => !string.IsNullOrWhiteSpace(c))));
            SetCollection(StatusOptions, new[] { "ACTIVE", "INACTIVE" });

            // The default year is selected only if it is non-blank and present in the list;
            // otherwise the selection is "All". The term follows the same rule.
            SelectedYear = !string.IsNullOrWhiteSpace(PickerDataService.DefaultYear)
                           && AcademicYears.Contains(PickerDataService.DefaultYear)
                ? PickerDataService.DefaultYear
                : "All";
            SelectedTerm = !string.IsNullOrWhiteSpace(PickerDataService.DefaultTerm)
                           && Terms.Contains(PickerDataService.DefaultTerm)
                ? PickerDataService.DefaultTerm
                : "All";
            SelectedClass = "All";
            SelectedStream = "All";
            SelectedCategory = "All";
            // StatusFilter already holds "ACTIVE" at this point, so its setter returns without
            // raising notifications.
            StatusFilter = "ACTIVE";
        }

        /// <summary>
        /// Clears the target, then adds values in input order, skipping blanks and keeping the
        /// first spelling of case-insensitive duplicates, so "All", "S1", "s1" gives "All", "S1".
        /// </summary>
        private static void SetCollection(ObservableCollection<string> target, IEnumerable<string> values)
        {
            target.Clear();
            var distinct = values
                .Where(v => !string.IsNullOrWhiteSpace(v))
                .Distinct(StringComparer.OrdinalIgnoreCase);

            foreach (var item in distinct)
            {
                target.Add(item);
            }
        }

        // ==================== LOAD STUDENTS ====================

        private async Task LoadStudentsAsync()
        {
            try
            {
                IsLoading = true;
                StatusMessage = "Loading students from student term API...";
                
                // Both lists are emptied before the API call, so after a failed load the album
                // shows nothing.
                Students.Clear();
                _allStudents.Clear();

                // Year and term fall back to the picker defaults when blank or "All", so the API
                // always gets a concrete year and term. Class "All" becomes an empty string, while
                // stream "All" becomes null.
                var year = string.IsNullOrWhiteSpace(SelectedYear) || SelectedYear.Equals("All", StringComparison.OrdinalIgnoreCase)
                    ? PickerDataService.DefaultYear
                    : SelectedYear;
                var term = string.IsNullOrWhiteSpace(SelectedTerm) || SelectedTerm.Equals("All", StringComparison.OrdinalIgnoreCase)
                    ? PickerDataService.DefaultTerm
                    : SelectedTerm;
                var className = string.IsNullOrWhiteSpace(SelectedClass) || SelectedClass.Equals("All", StringComparison.OrdinalIgnoreCase)
                    ? string.Empty
                    : SelectedClass;
                string? stream = string.IsNullOrWhiteSpace(SelectedStream) || SelectedStream.Equals("All", StringComparison.OrdinalIgnoreCase)
                    ? null
                    : SelectedStream;
                // The StatusFilter setter never stores a blank value, so this passes the current
                // status unless the field was left blank some other way.
                string? status = string.IsNullOrWhiteSpace(StatusFilter) ? null : StatusFilter;

                var dtos = await _studentsApi.LoadStudentsAsync(year, term, className, stream, status);

                foreach (var dto in dtos)
                {
                    // Categories whose upper-cased text contains "ART" become "ARTS", and those
                    // containing "SCI" become "SCIENCES"; other values are kept as given. "ART" is
                    // checked first, so "ART & SCIENCE" becomes "ARTS".
                    var normalizedCategory = string.IsNullOrWhiteSpace(dto.Category)
                        ? string.Empty
                        : dto.Category.ToUpperInvariant().Contains("ART")
                            ? "ARTS"
                            : dto.Category.ToUpperInvariant().Contains("SCI")
                                ? "SCIENCES"
                                : dto.Category;

                    // Null DTO fields become empty strings so the Contains and Equals calls in
                    // ApplyFiltersToAlbum never receive null; the photo path is resolved on disk
                    // here, once per student, during the load.
                    var student = new StudentPhotoItem
                    {
                        StudentNumber = dto.StudentNumber ?? string.Empty,
                        FirstName = dto.FirstName ?? string.Empty,
                        LastName = dto.LastName ?? string.Empty,
                        OtherName = dto.OtherName ?? string.Empty,
                        Class = dto.Class ?? string.Empty,
                        Stream = dto.Stream ?? string.Empty,
                        AcademicYear = dto.AcademicYear ?? string.Empty,
                        Term = dto.Term ?? string.Empty,
                        Category = normalizedCategory,
                        PhotoPath = ResolvePhotoPath(dto.Class, dto.Stream, dto.LastName, dto.FirstName, dto.OtherName)
                    };

                    _allStudents.Add(student);
                }

                // Set only after every DTO is mapped; if the API call or the mapping throws, the
                // previous loaded criteria stay, even though _allStudents is already empty.
                _loadedYear = year;
                _loadedTerm = term;
                _loadedClass = className;
                _loadedStream = stream ?? string.Empty;
                _loadedStatus = status ?? string.Empty;

                // Options are rebuilt before filtering because this may reset selections that are
                // missing from the new lists, and ApplyFiltersToAlbum then reads those selections.
                UpdateFilterOptionsFromLoadedData();
                ApplyFiltersToAlbum();

                // Counts the whole loaded list, while PhotoCount counts only the filtered students
                // shown.
                var photosCount = _allStudents.Count(s => s.HasPhoto);
                StatusMessage = $"Loaded {_allStudents.Count} students ({photosCount} with photos)";
            }
            catch (Exception ex)
            {
                // The error is shown in the status line and in a message box; the lists stay as
                // cleared above.
                StatusMessage = $"Error: {ex.Message}";
                MessageBox.Show($"Error loading students: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                IsLoading = false;
            }
        }

        // ==================== APPLY FILTER ====================

        private async Task ApplyFilterAsync()
        {
            // Same mapping as in LoadStudentsAsync, except that stream and status become empty
            // strings instead of null, matching how _loadedStream and _loadedStatus were stored.
            var year = string.IsNullOrWhiteSpace(SelectedYear) || SelectedYear.Equals("All", StringComparison.OrdinalIgnoreCase)
                ? PickerDataService.DefaultYear
                : SelectedYear;
            var term = string.IsNullOrWhiteSpace(SelectedTerm) || SelectedTerm.Equals("All", StringComparison.OrdinalIgnoreCase)
                ? PickerDataService.DefaultTerm
                : SelectedTerm;
            var className = string.IsNullOrWhiteSpace(SelectedClass) || SelectedClass.Equals("All", StringComparison.OrdinalIgnoreCase)
                ? string.Empty
                : SelectedClass;
            var stream = string.IsNullOrWhiteSpace(SelectedStream) || SelectedStream.Equals("All", StringComparison.OrdinalIgnoreCase)
                ? string.Empty
                : SelectedStream;
            var status = string.IsNullOrWhiteSpace(StatusFilter) ? string.Empty : StatusFilter;

            // A reload happens when nothing is loaded or when any server-side criterion differs
            // case-insensitively from the last load. Search text and category are not criteria, so
            // changing class from "S.1" to "S.2" reloads, but typing a name only refilters. A load
            // that returned no students reloads on every apply.
            var needDataReload =
                _allStudents.Count == 0 ||
                !string.Equals(_loadedYear, year, StringComparison.OrdinalIgnoreCase) ||
                !string.Equals(_loadedTerm, term, StringComparison.OrdinalIgnoreCase) ||
                !string.Equals(_loadedClass, className, StringComparison.OrdinalIgnoreCase) ||
                !string.Equals(_loadedStream, stream, StringComparison.OrdinalIgnoreCase) ||
                !string.Equals(_loadedStatus, status, StringComparison.OrdinalIgnoreCase);

            if (needDataReload)
            {
                // LoadStudentsAsync already ends by filtering into Students, so nothing more is
                // needed here.
                await LoadStudentsAsync();
                return;
            }

            IsLoading = true;
            try
            {
                ApplyFiltersToAlbum();
                // PhotoCount was just refreshed by ApplyFiltersToAlbum, so the message reflects
                // the current view.
                StatusMessage = $"Showing {Students.Count} students ({PhotoCount} photos available)";
            }
            finally
            {
                IsLoading = false;
            }
        }

        private void ApplyFiltersToAlbum()
        {
            // Builds a deferred LINQ chain in which each non-"All" selection adds a
            // case-insensitive equality test. Year, term, class and stream are checked again in
            // memory even though the API was queried with them.
            var filtered = _allStudents.AsEnumerable();

            if (!string.IsNullOrWhiteSpace(SearchTerm))
            {
                // The term is trimmed and matched as a case-insensitive substring of the number or
                // of any name part, so " ann " matches "Joanne".
                var term = SearchTerm.Trim();
                filtered = filtered.Where(s =>
                    s.StudentNumber.Contains(term, StringComparison.OrdinalIgnoreCase) ||
                    s.FirstName.Contains(term, StringComparison.OrdinalIgnoreCase) ||
                    s.LastName.Contains(term, StringComparison.OrdinalIgnoreCase) ||
                    s.OtherName.Contains(term, StringComparison.OrdinalIgnoreCase));
            }

            if (!string.IsNullOrWhiteSpace(SelectedYear) && !SelectedYear.Equals("All", StringComparison.OrdinalIgnoreCase))
            {
                // These lambdas read the Selected properties when ToList runs below; that happens
                // later in this same method, so the values are the same.
                filtered = filtered.Where(s => string.Equals(s.AcademicYear, SelectedYear, StringComparison.OrdinalIgnoreCase));
            }

            if (!string.IsNullOrWhiteSpace(SelectedTerm) && !SelectedTerm.Equals("All", StringComparison.OrdinalIgnoreCase))
            {
                filtered = filtered.Where(s => string.Equals(s.Term, SelectedTerm, StringComparison.OrdinalIgnoreCase));
            }

            if (!string.IsNullOrWhiteSpace(SelectedClass) && !SelectedClass.Equals("All", StringComparison.OrdinalIgnoreCase))
            {
                filtered = filtered.Where(s => string.Equals(s.Class, SelectedClass, StringComparison.OrdinalIgnoreCase));
            }

            if (!string.IsNullOrWhiteSpace(SelectedStream) && !SelectedStream.Equals("All", StringComparison.OrdinalIgnoreCase))
            {
                filtered = filtered.Where(s => string.Equals(s.Stream, SelectedStream, StringComparison.OrdinalIgnoreCase));
            }

            if (!string.IsNullOrWhiteSpace(SelectedCategory) && !SelectedCategory.Equals("All", StringComparison.OrdinalIgnoreCase))
            {
                filtered = filtered.Where(s => string.Equals(s.Category, SelectedCategory, StringComparison.OrdinalIgnoreCase));
            }

            // Sorted by last name and then first name with the default string comparer, which is
            // culture-sensitive.
            var students = filtered
                .OrderBy(s => s.LastName)
                .ThenBy(s => s.FirstName)
                .ToList();

            // Refilled item by item, so the view receives one collection-changed notification per
            // student after a single reset.
            Students.Clear();
            foreach (var student in students)
            {
                Students.Add(student);
            }

            // Stored as text for direct display in bindings and messages.
            PhotoCount = Students.Count(s => s.HasPhoto).ToString();
        }

        private void UpdateFilterOptionsFromLoadedData()
        {
            // Each list merges the picker's base values with values from the loaded students and
            // removes case-insensitive duplicates, keeping the picker's spelling first. Years are
            // sorted descending as strings, so base "2023" and loaded "2024" give "2024", "2023";
            // the other lists are sorted ascending.
            var years = PickerDataService.Years
                .Where(y => !string.IsNullOrWhiteSpace(y))
                .Concat(_allStudents.Select(s => s.AcademicYear))
                .Where(y => !string.IsNullOrWhiteSpace(y))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderByDescending(y => y)
                .ToList();

            var terms = PickerDataService.Terms
                .Where(t => !string.IsNullOrWhiteSpace(t))
                .Concat(_allStudents.Select(s => s.Term))
                .Where(t => !string.IsNullOrWhiteSpace(t))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(t => t)
                .ToList();

            var classes = PickerDataService.Classes
                .Where(c => !string.IsNullOrWhiteSpace(c))
                .Concat(_allStudents.Select(s => s.Class))
                .Where(c => !string.IsNullOrWhiteSpace(c))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(c => c)
                .ToList();

            var streams = PickerDataService.Streams
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Concat(_allStudents.Select(s => s.Stream))
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(s => s)
                .ToList();

            // Loaded categories are already normalized, so "ARTS" or "SCIENCES" can be added here
            // alongside the picker's categories.
            var categories = PickerDataService.Categories
                .Where(c => !string.IsNullOrWhiteSpace(c))
                .Concat(_allStudents.Select(s => s.Category))
                .Where(c => !string.IsNullOrWhiteSpace(c))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(c => c)
                .ToList();

            // Both branches start with "All", so an empty list still leaves "All" selectable.
            SetCollection(AcademicYears, years.Count > 0 ? new[] { "All" }.Concat(years) : new[] { "All" });
            SetCollection(Terms, terms.Count > 0 ? new[] { "All" }.Concat(terms) : new[] { "All" });
            SetCollection(Classes, classes.Count > 0 ? new[] { "All" }.Concat(classes) : new[] { "All" });
            SetCollection(Streams, streams.Count > 0 ? new[] { "All" }.Concat(streams) : new[] { "All" });
            SetCollection(Categories, categories.Count > 0 ? new[] { "All" }.Concat(categories) : new[] { "All" });

            // Contains uses the collection's default string equality, which is case-sensitive, so
            // a selection that differs only in case from the listed spelling is also replaced.
            // Year and term fall back to their defaults when listed, and otherwise to "All".
            if (SelectedYear == null || !AcademicYears.Contains(SelectedYear))
            {
                SelectedYear = !string.IsNullOrWhiteSpace(PickerDataService.DefaultYear)
                               && AcademicYears.Contains(PickerDataService.DefaultYear)
                    ? PickerDataService.DefaultYear
                    : "All";
            }

            if (SelectedTerm == null || !Terms.Contains(SelectedTerm))
            {
                SelectedTerm = !string.IsNullOrWhiteSpace(PickerDataService.DefaultTerm)
                               && Terms.Contains(PickerDataService.DefaultTerm)
                    ? PickerDataService.DefaultTerm
                    : "All";
            }

            // Class, stream and category have no default; a selection that is missing from its
            // list becomes "All".
            if (SelectedClass == null || !Classes.Contains(SelectedClass)) SelectedClass = "All";
            if (SelectedStream == null || !Streams.Contains(SelectedStream)) SelectedStream = "All";
            if (SelectedCategory == null || !Categories.Contains(SelectedCategory)) SelectedCategory = "All";
        }

        // ==================== EXPORT PDF ====================

        private async Task ExportPdfAsync()
        {
            // Yields once so the rest of the method runs as a continuation; the PDF itself is then
            // built synchronously by GeneratePdf.
            await Task.Yield();

            try
            {
                // Only the visible, filtered students are exported, not the whole loaded list.
                if (Students.Count == 0)
                {
                    MessageBox.Show("No students available to export.", "Export PDF", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var dialog = new SaveFileDialog
                {
                    Filter = "PDF Files (*.pdf)|*.pdf",
                    DefaultExt = ".pdf",
                    FileName = $"Student_Photo_Album_{DateTime.Now:yyyyMMdd}.pdf"
                };

                // ShowDialog returns a nullable bool; cancelling or closing gives something other
                // than true, and nothing is written.
                if (dialog.ShowDialog() != true) return;

                // Takes a snapshot so the document and the summary counts use one fixed list.
                var exportRows = Students.ToList();
                // Thirty cards per page, rounded up: 61 students gives 61 / 30.0 = 2.03, so 3
                // pages, matching the grouping below.
                var totalPages = (int)Math.Ceiling(exportRows.Count / 30.0);
                StatusMessage = $"Generating PDF: {totalPages} page(s) with {exportRows.Count} students...";

                Document.Create(container =>
                {
                    // Pairs each student with its index and groups by index / 30, so indexes 0–29
                    // form group 0, 30–59 group 1, and so on; pageNumber adds 1 for display.
                    foreach (var pageGroup in exportRows.Select((student, index) => new
                    {
                        student,
                        index
                    }).GroupBy(x => x.index / 30))
                    {
                        var pageNumber = pageGroup.Key + 1;
                        var pageStudents = pageGroup.Select(x => x.student).ToList();

                        // Each group becomes its own page, so the header shows that page's number
                        // and its own photo count.
                        container.Page(page =>
                    {
                        page.Size(PageSizes.A4.Portrait());
                        page.Margin(15);
                        page.DefaultTextStyle(x => x.FontSize(8));

                        page.Header().Column(col =>
                        {
                            col.Item().Row(row =>
                            {
                                row.RelativeItem().Text("STUDENTS PHOTO ALBUM")
                                    .FontSize(14).SemiBold().FontColor(Colors.Blue.Medium);
                                row.RelativeItem().AlignRight()
                                    .Text($"Page {pageNumber} of {totalPages}")
                                    .FontSize(9).FontColor(Colors.Grey.Darken1);
                            });

                            col.Item().PaddingTop(5).Row(row =>
                            {
                                row.RelativeItem().Text($"Generated: {DateTime.Now:dd-MMM-yyyy HH:mm}")
                                    .FontSize(7).FontColor(Colors.Grey.Darken1);
                                row.RelativeItem().AlignRight()
                                    .Text($"Photos: {pageStudents.Count(s => s.HasPhoto)}/{pageStudents.Count}")
                                    .FontSize(7).FontColor(Colors.Grey.Darken1);
                            });

                            col.Item().PaddingTop(5).LineHorizontal(0.5f).LineColor(Colors.Grey.Lighten1);
                        });

                        page.Content().PaddingTop(8).Grid(grid =>
                        {
                            // Five columns, and with 30 cards per page that gives six rows of
                            // 100-point-high cells.
                            grid.Columns(5);
                            grid.Spacing(8);
                            grid.AlignCenter();

                            foreach (var student in pageStudents)
                            {
                                grid.Item(1).Height(100).Border(0.5f).BorderColor(Colors.Grey.Lighten2)
                                    .Padding(4)
                                    .Column(card =>
                                    {
                                        card.Item().Height(60).Background(Colors.Grey.Lighten4).AlignCenter().AlignMiddle().Element(imgContainer =>
                                        {
                                            // A photo is drawn only when the student has one, the
                                            // path is non-blank and the file still exists at
                                            // export time; otherwise the placeholder text is used.
                                            if (student.HasPhoto && !string.IsNullOrWhiteSpace(student.PhotoPath) && File.Exists(student.PhotoPath))
                                            {
                                                // Exceptions thrown by the Image call itself are
                                                // replaced with red error text, so one card does not
                                                // end the whole export.
                                                try
                                                {
                                                    imgContainer.Image(student.PhotoPath)
                                                        .FitArea();
                                                }
                                                catch
                                                {
                                                    imgContainer.Text("Error loading")
                                                        .FontSize(6).FontColor(Colors.Red.Medium);
                                                }
                                            }
                                            else
                                            {
                                                imgContainer.Text("📷 NO PHOTO")
                                                    .FontSize(6).FontColor(Colors.Grey.Darken1);
                                            }
                                        });

                                        card.Item().PaddingTop(2).Text(student.DisplayName)
                                            .FontSize(6).SemiBold().AlignCenter().LineHeight(1.1f);
                                        card.Item().Text(student.StudentNumber)
                                            .FontSize(5).FontColor(Colors.Grey.Darken1).AlignCenter();
                                    });
                            }

                            // The page is padded with "Empty" cells up to 30, so 61 students leave
                            // the third page with 1 card and 29 placeholders.
                            var emptySpots = 30 - pageStudents.Count;
                            for (int i = 0; i < emptySpots; i++)
                            {
                                grid.Item(1).Height(100).Border(0.5f).BorderColor(Colors.Grey.Lighten2)
                                    .Padding(4)
                                    .Background(Colors.Grey.Lighten5).AlignCenter().AlignMiddle()
                                    .Text("Empty").FontSize(6).FontColor(Colors.Grey.Lighten1);
                            }
                        });

                        page.Footer().Column(col =>
                        {
                            col.Item().LineHorizontal(0.5f).LineColor(Colors.Grey.Lighten1);
                            col.Item().PaddingTop(3).Row(row =>
                            {
                                // Describes the current filter selections at generation time, so
                                // every page carries the same text.
                                row.RelativeItem().Text(GetFilterDescription())
                                    .FontSize(6).FontColor(Colors.Grey.Darken1);
                                row.RelativeItem().AlignRight()
                                    .Text($"DradebexWPF • {DateTime.Now:yyyy-MM-dd}")
                                    .FontSize(6).FontColor(Colors.Grey.Darken1);
                            });
                        });
                    });
                    }
                }).GeneratePdf(dialog.FileName);

                // Reached only after GeneratePdf returns; the photo total covers all exported
                // rows, not one page.
                StatusMessage = $"PDF exported successfully: {Path.GetFileName(dialog.FileName)}";
                MessageBox.Show(
                    $"Photo album PDF exported successfully!\n\n" +
                    $"Pages: {totalPages}\n" +
                    $"Students: {exportRows.Count}\n" +
                    $"Photos: {exportRows.Count(s => s.HasPhoto)}\n\n" +
                    $"File: {dialog.FileName}", 
                    "Export PDF", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Catches failures from the dialog, rendering or file writing, and reports them in
                // the status line and a message box.
                StatusMessage = $"PDF export failed: {ex.Message}";
                MessageBox.Show($"Failed to export PDF: {ex.Message}\n\nPlease check if you have write permissions and try again.", 
                    "Export PDF", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // ==================== HELPER: CREATE STUDENT CARD ====================

        private static void CreateStudentCard(QuestPDF.Infrastructure.IContainer container, StudentPhotoItem student)
        {
            // Builds one card with a 70-point image area, the name, the number and a class-stream
            // line; the Trim removes the trailing space when the stream is empty, so class "S.1"
            // with no stream prints "S.1".
            container.Height(100).Border(0.5f).BorderColor(Colors.Grey.Lighten2)
                .Padding(4)
                .Column(card =>
                {
                    card.Item().Height(70).Background(Colors.Transparent).AlignCenter().AlignMiddle().Element(imgContainer =>
                    {
                        if (student.HasPhoto && !string.IsNullOrWhiteSpace(student.PhotoPath) && File.Exists(student.PhotoPath))
                        {
                            try
                            {
                                imgContainer.Image(student.PhotoPath)
                                    .FitArea();
                            }
                            catch (Exception)
                            {
                                imgContainer.Text("Error loading photo")
                                    .FontSize(6).FontColor(Colors.Red.Medium);
                            }
                        }
                        else
                        {
                            imgContainer.Text("📷 NO PHOTO")
                                .FontSize(6).FontColor(Colors.Grey.Darken1);
                        }
                    });

                    card.Item().PaddingTop(4).Text(student.DisplayName)
                        .FontSize(7).SemiBold().LineHeight(1.1f);
                    card.Item().Text(student.StudentNumber)
                        .FontSize(6).FontColor(Colors.Grey.Darken1);
                    card.Item().Text($"{student.Class} {student.Stream}".Trim())
                        .FontSize(6).FontColor(Colors.Grey.Darken1);
                });
        }

        private string GetFilterDescription()
        {
            // Lists only the filters that differ from their defaults, joined with " • ", so class
            // "S.2" with status INACTIVE gives "Class: S.2 • Status: INACTIVE"; with nothing set
            // it returns "All Students". The "All" test here is case-sensitive, unlike the
            // filtering.
            var parts = new List<string>();
            if (!string.IsNullOrWhiteSpace(SearchTerm)) parts.Add($"Search: '{SearchTerm}'");
            if (!string.IsNullOrWhiteSpace(SelectedYear) && SelectedYear != "All") parts.Add($"Year: {SelectedYear}");
            if (!string.IsNullOrWhiteSpace(SelectedTerm) && SelectedTerm != "All") parts.Add($"Term: {SelectedTerm}");
            if (!string.IsNullOrWhiteSpace(SelectedClass) && SelectedClass != "All") parts.Add($"Class: {SelectedClass}");
            if (!string.IsNullOrWhiteSpace(SelectedStream) && SelectedStream != "All") parts.Add($"Stream: {SelectedStream}");
            if (!string.IsNullOrWhiteSpace(SelectedCategory) && SelectedCategory != "All") parts.Add($"Category: {SelectedCategory}");
            if (StatusFilter != "ACTIVE") parts.Add($"Status: {StatusFilter}");
            
            return parts.Count > 0 ? string.Join(" • ", parts) : "All Students";
        }

        // ==================== PHOTO RESOLUTION ====================
        private static string ResolvePhotoPath(string className, string streamName,
            string lastName, string firstName, string otherName)
        {
            // Looks for the photo in the folder for the normalized class; a missing folder means
            // no photo, returned as an empty string.
            var folderName = NormalizeClassFolderName(className);
            var folderPath = Path.Combine(PhotoBasePath, folderName);
            if (!Directory.Exists(folderPath)) return string.Empty;

            // Name parts are trimmed and upper-cased, and blank parts become "", so the checks
            // below only see non-blank parts.
            var ln = NormalizePhotoNamePart(lastName, "");
            var fn = NormalizePhotoNamePart(firstName, "");
            var on = NormalizePhotoNamePart(otherName, "");

            // Candidates in order: "LAST FIRST"; then, when an other name exists, "LAST FIRST
            // OTHER" and "FIRST LAST OTHER"; or a lone last or first name when the other part is
            // missing. Last "AA", first "BB", other "CC" gives "AA BB", "AA BB CC", "BB AA CC".
            var candidateBaseNames = new List<string>();

            if (!string.IsNullOrWhiteSpace(fn) && !string.IsNullOrWhiteSpace(ln))
                candidateBaseNames.Add(ln + " " + fn);

            if (!string.IsNullOrWhiteSpace(fn) && !string.IsNullOrWhiteSpace(on) && !string.IsNullOrWhiteSpace(ln))
            {
                candidateBaseNames.Add($"{ln} {fn} {on}");
                candidateBaseNames.Add($"{fn} {ln} {on}");
            }

            if (!string.IsNullOrWhiteSpace(ln) && string.IsNullOrWhiteSpace(fn))
            {
                candidateBaseNames.Add(ln);
            }

            if (!string.IsNullOrWhiteSpace(fn) && string.IsNullOrWhiteSpace(ln))
            {
                candidateBaseNames.Add(fn);
            }

            // Each candidate is tried with six extension spellings in a fixed order, and the first
            // existing file wins.
            foreach (var baseName in candidateBaseNames.Distinct(StringComparer.OrdinalIgnoreCase))
            {
                var path = Path.Combine(folderPath, baseName + ".PNG");
                if (File.Exists(path)) return path;

                path = Path.Combine(folderPath, baseName + ".png");
                if (File.Exists(path)) return path;

                var jpg = Path.Combine(folderPath, baseName + ".JPG");
                if (File.Exists(jpg)) return jpg;

                jpg = Path.Combine(folderPath, baseName + ".jpg");
                if (File.Exists(jpg)) return jpg;

                var jpeg = Path.Combine(folderPath, baseName + ".JPEG");
                if (File.Exists(jpeg)) return jpeg;

                jpeg = Path.Combine(folderPath, baseName + ".jpeg");
                if (File.Exists(jpeg)) return jpeg;
            }

            // Fallback scan: any PNG, JPG or JPEG file whose name, reduced to upper-case letters
            // and digits, equals first, other and last joined in that order. "bb-cc aa.jpg"
            // reduces to "BBCCAA" and matches target "BBCCAA"; the first match in enumeration
            // order is returned.
            var targetName = NormalizeForCompare(string.Join(" ", new[] { fn, on, ln }.Where(s => !string.IsNullOrWhiteSpace(s))));
            foreach (var file in Directory.EnumerateFiles(folderPath, "*.*"))
            {
                var ext = Path.GetExtension(file).ToUpperInvariant();
                if (ext != ".PNG" && ext != ".JPG" && ext != ".JPEG") continue;

                var fileName = Path.GetFileNameWithoutExtension(file).ToUpperInvariant();
                var normalizedFile = NormalizeForCompare(fileName);
                if (normalizedFile == targetName)
                {
                    return file;
                }
            }

            return string.Empty;

            // Drops spaces, punctuation and symbols, and upper-cases the rest, so spacing and
            // separators do not affect the match.
            static string NormalizeForCompare(string value) =>
                new string(value.Where(char.IsLetterOrDigit).Select(char.ToUpperInvariant).ToArray());
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Setters pass explicit names; CallerMemberName only fills the name when it is omitted.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Trims and upper-cases a name part; null or whitespace gives the fallback.
        /// </summary>
        internal static string NormalizePhotoNamePart(string value, string fallback = "") =>
            string.IsNullOrWhiteSpace(value) ? fallback : value.Trim().ToUpperInvariant();

        /// <summary>
        /// Maps the short and long forms of senior classes 1 to 6 to one folder name, so " s.3 "
        /// and "Senior 3" both give "SENIOR THREE". Any other value is returned trimmed and
        /// upper-cased, so "Form 2" gives "FORM 2", and null or blank gives "GENERAL".
        /// </summary>
        internal static string NormalizeClassFolderName(string source)
        {
            var t = source?.Trim().ToUpperInvariant() ?? string.Empty;
            return t switch
            {
                "S.1" or "S1" or "SENIOR 1" or "SENIOR ONE" => "SENIOR ONE",
                "S.2" or "S2" or "SENIOR 2" or "SENIOR TWO" => "SENIOR TWO",
                "S.3" or "S3" or "SENIOR 3" or "SENIOR THREE" => "SENIOR THREE",
                "S.4" or "S4" or "SENIOR 4" or "SENIOR FOUR" => "SENIOR FOUR",
                "S.5" or "S5" or "SENIOR 5" or "SENIOR FIVE" => "SENIOR FIVE",
                "S.6" or "S6" or "SENIOR 6" or "SENIOR SIX" => "SENIOR SIX",
                _ => string.IsNullOrWhiteSpace(t) ? "GENERAL" : t
            };
        }
    }

}
