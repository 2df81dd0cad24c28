/*
 * Shows student load records in a WPF dialog and lets the user narrow them by class, stream,
 * category, status and free text. The checked rows can then be sent to the students API, either to
 * add them to a term or to exclude them. The constructor wraps each record in a
 * MissingStudentItem, binds the window to itself and calls PopulateFilterOptions, which fills the
 * drop-down lists and runs ApplyFilters. Every filter setter reruns ApplyFilters, which rebuilds
 * FilteredStudents from MissingStudents. After a successful API call the sent items are removed
 * and PopulateFilterOptions runs again, so options and counts reflect only what remains.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Windows.Input;
using ObvoTix.DTOs;
using ObvoTix.Services;

namespace ObvoTix.Pages.Basic
{
    public partial class MissingStudentsDialog : Window, INotifyPropertyChanged
    {
        private readonly PickerDataService _pickerDataService = new();
        /// <summary>
        /// The full set of wrapped records. FilteredStudents is always rebuilt from it and holds
        /// the same instances, so removing a selected item by reference here removes that row.
        /// </summary>
        public ObservableCollection<MissingStudentItem> MissingStudents { get; } = new();
        public ObservableCollection<MissingStudentItem> FilteredStudents { get; } = new();
        public ObservableCollection<string> AvailableClasses { get; } = new();
        public ObservableCollection<string> AvailableStreams { get; } = new();
        public ObservableCollection<string> AvailableCategories { get; } = new();
        public ObservableCollection<string> AvailableStatuses { get; } = new();

        /// <summary>
        /// "All" is the value meaning no restriction on that field; it is also the first entry of
        /// every option list.
        /// </summary>
        private string _selectedClass = "All";
        private string _selectedStream = "All";
        private string _selectedCategory = "All";
        private string _selectedStatus = "All";
        private string _searchText = "";
        private string _filteredCount = "";

        /// <summary>
        /// Term context from the caller, sent unchanged in every add or exclude request. _class and
        /// _stream also decide the initial class and stream filter.
        /// </summary>
        private readonly string _year;
        private readonly string _term;
        private readonly string _class;
        private readonly string _stream;

        public event PropertyChangedEventHandler? PropertyChanged;

        public ICommand AddSelectedToTermCommand { get; private set; }
        public ICommand ExcludeSelectedFromTermCommand { get; private set; }
        public ICommand ClearFiltersCommand { get; private set; }

        public string SelectedClass
        {
            get => _selectedClass;
            set
            {
                // Returning early on an equal value avoids a redundant refilter. It also means
                // reassigning the same value does not refresh the list.
                if (_selectedClass == value) return;
                _selectedClass = value;
                OnPropertyChanged(nameof(SelectedClass));
                ApplyFilters();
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
                ApplyFilters();
            }
        }

        public string SelectedCategory
        {
            get => _selectedCategory;
            set
            {
                if (_selectedCategory == value) return;
                _selectedCategory = value;
                OnPropertyChanged(nameof(SelectedCategory));
                ApplyFilters();
            }
        }

        public string SelectedStatus
        {
            get => _selectedStatus;
            set
            {
                if (_selectedStatus == value) return;
                _selectedStatus = value;
                OnPropertyChanged(nameof(SelectedStatus));
                ApplyFilters();
            }
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                if (_searchText == value) return;
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
                ApplyFilters();
            }
        }

        public string FilteredCount
        {
            get => _filteredCount;
            set
            {
                if (_filteredCount == value) return;
                _filteredCount = value;
                OnPropertyChanged(nameof(FilteredCount));
            }
        }

        public bool IsAllSelected
        {
            // False for an empty list, so the select-all state is unchecked when no rows are
            // shown.
            get => FilteredStudents.Any() && FilteredStudents.All(s => s.IsSelected);
            set
            {
                // Only rows passing the current filters change; hidden rows keep their selection,
                // but both commands read FilteredStudents and so ignore them.
                foreach (var student in FilteredStudents)
                {
                    student.IsSelected = value;
                }
                OnPropertyChanged(nameof(IsAllSelected));
            }
        }

        public MissingStudentsDialog(ObservableCollection<StudentLoadClientDto> missingStudents, string year, string term, string @class, string stream)
        {
            InitializeComponent();
            _year = year;
            _term = term;
            _class = @class;
            // A null stream becomes empty, so MatchOrAll maps it to "All" and both requests send a
            // null Stream.
            _stream = stream ?? string.Empty;

            AddSelectedToTermCommand = new RelayCommand<object>(ExecuteAddSelectedToTerm);
            ExcludeSelectedFromTermCommand = new RelayCommand<object>(ExecuteExcludeSelectedFromTerm);
            ClearFiltersCommand = new RelayCommand<object>(ExecuteClearFilters);

            foreach (var s in missingStudents)
            {
                MissingStudents.Add(new MissingStudentItem(s));
            }

            // PopulateFilterOptions runs last because it reads MissingStudents, which must already
            // hold every wrapped record.
            DataContext = this;
            PopulateFilterOptions();
        }

        private void PopulateFilterOptions()
        {
            FillOptions(AvailableClasses, MissingStudents.Select(s => s.Class));
            FillOptions(AvailableStreams, MissingStudents.Select(s => s.Stream));
            FillOptions(AvailableCategories, MissingStudents.Select(s => s.Category));
            FillOptions(AvailableStatuses, MissingStudents.Select(s => s.Status));

            // Class and stream start at the dialog's own class and stream when some record carries
            // that value, otherwise "All". Category and status always reset, while SearchText is
            // kept, including after an add or exclude.
            SelectedClass = MatchOrAll(AvailableClasses, _class);
            SelectedStream = MatchOrAll(AvailableStreams, _stream);
            SelectedCategory = "All";
            SelectedStatus = "All";

            // Needed because the setters above skip ApplyFilters when the value is unchanged, as
            // happens on a repeat call after records are removed.
            ApplyFilters();
        }

        /// <summary>
        /// Rebuilds an option list as "All" followed by the distinct non-blank values, compared
        /// ignoring case with the first spelling seen kept, then sorted. For example, "S1", "s1",
        /// "" and "A" give All, A, S1.
        /// </summary>
        private static void FillOptions(ObservableCollection<string> target, IEnumerable<string> source)
        {
            target.Clear();
            target.Add("All");
            foreach (var value in source
                         .Where(x => !string.IsNullOrWhiteSpace(x))
                         .Distinct(StringComparer.OrdinalIgnoreCase)
                         .OrderBy(x => x))
            {
                target.Add(value);
            }
        }

        private static void FillOptionsFromPicker(ObservableCollection<string> target, IEnumerable<string> source)
        {
            target.Clear();
            target.Add("All");
            foreach (var value in source.Where(x => !string.IsNullOrWhiteSpace(x)))
            {
                target.Add(value);
            }
        }

        /// <summary>
        /// Returns the option list's own spelling of value, so the selection equals an entry in the
        /// list: "s1" yields "S1". Blank input or no match yields "All", e.g. when no remaining
        /// record has the dialog's class.
        /// </summary>
        private static string MatchOrAll(ObservableCollection<string> options, string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return "All";

            return options.FirstOrDefault(x => string.Equals(x, value, StringComparison.OrdinalIgnoreCase)) ?? "All";
        }

        private void ApplyFilters()
        {
            FilteredStudents.Clear();
            // The filters below combine with AND, and each one is skipped when its selection is
            // "All" or blank.
            IEnumerable<MissingStudentItem> query = MissingStudents.AsEnumerable();

            if (!string.IsNullOrWhiteSpace(SelectedClass) && SelectedClass != "All")
            {
                query = query.Where(s => string.Equals(s.Class, SelectedClass, StringComparison.OrdinalIgnoreCase));
            }

            if (!string.IsNullOrWhiteSpace(SelectedStream) && SelectedStream != "All")
            {
                query = query.Where(s => string.Equals(s.Stream, SelectedStream, StringComparison.OrdinalIgnoreCase));
            }

            if (!string.IsNullOrWhiteSpace(SelectedCategory) && SelectedCategory != "All")
            {
                query = query.Where(s => string.Equals(s.Category, SelectedCategory, StringComparison.OrdinalIgnoreCase));
            }

            if (!string.IsNullOrWhiteSpace(SelectedStatus) && SelectedStatus != "All")
            {
                query = query.Where(s => string.Equals(s.Status, SelectedStatus, StringComparison.OrdinalIgnoreCase));
            }

            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                // The trimmed text is matched as a case-insensitive substring of number, names,
                // LIN or payment code. None of these is null because MissingStudentItem maps
                // blanks to "".
                var q = SearchText.Trim();
                query = query.Where(s =>
                    s.StudentNumber.Contains(q, StringComparison.OrdinalIgnoreCase) ||
                    s.FirstName.Contains(q, StringComparison.OrdinalIgnoreCase) ||
                    s.LastName.Contains(q, StringComparison.OrdinalIgnoreCase) ||
                    s.OtherName.Contains(q, StringComparison.OrdinalIgnoreCase) ||
                    s.LIN.Contains(q, StringComparison.OrdinalIgnoreCase) ||
                    s.PaymentCode.Contains(q, StringComparison.OrdinalIgnoreCase));
            }

            foreach (var item in query)
            {
                FilteredStudents.Add(item);
            }

            // For example, "Showing 3 of 10 students".
            FilteredCount = $"Showing {FilteredStudents.Count} of {MissingStudents.Count} students";
            // The select-all state depends on the rebuilt list, so it is renotified after every
            // rebuild.
            OnPropertyChanged(nameof(IsAllSelected));
        }

        private void ExecuteClearFilters(object parameter)
        {
            // Each setter reruns ApplyFilters when its value changes, so clearing rebuilds the
            // list up to five times.
            SelectedClass = "All";
            SelectedStream = "All";
            SelectedCategory = "All";
            SelectedStatus = "All";
            SearchText = "";
        }

        /// <summary>
        /// Sends only rows that are both selected and currently visible with a non-blank student
        /// number. Rows sharing a trimmed number, ignoring case, collapse to the first, so "a12"
        /// and "A12 " send one entry and the success message counts one.
        /// </summary>
        private async void ExecuteAddSelectedToTerm(object parameter)
        {
            var selectedStudents = FilteredStudents
                .Where(s => s.IsSelected && !string.IsNullOrWhiteSpace(s.StudentNumber))
                .GroupBy(s => s.StudentNumber.Trim(), StringComparer.OrdinalIgnoreCase)
                .Select(g => g.First())
                .ToList();
            if (!selectedStudents.Any())
            {
                MessageBox.Show("Please select students to add to term.", "No Selection", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                var apiClient = StudentsBasicApiClient.CreateDefault();
                // Blank optional fields go out as null and a blank status as "ACTIVE"; Stream is
                // null when the dialog has no stream.
                var request = new AddStudentsToTermDTO
                {
                    AcademicYear = _year,
                    Term = _term,
                    Class = _class,
                    Stream = string.IsNullOrWhiteSpace(_stream) ? null : _stream,
                    Students = selectedStudents.Select(s => new AddStudentToTermItemDTO
                    {
                        StudentNumber = s.StudentNumber.Trim(),
                        PaymentCode = string.IsNullOrWhiteSpace(s.PaymentCode) ? null : s.PaymentCode,
                        Category = string.IsNullOrWhiteSpace(s.Category) ? null : s.Category,
                        Section = string.IsNullOrWhiteSpace(s.Section) ? null : s.Section,
                        Status = string.IsNullOrWhiteSpace(s.Status) ? "ACTIVE" : s.Status
                    }).ToList()
                };

                // Any exception from creating the client or from this call is caught below and
                // shown in a message box, since an async void handler has no caller to receive it.
                var response = await apiClient.AddStudentsToTermAsync(request);
                if (response.Success)
                {
                    // Remove selected students from the dialog list
                    foreach (var student in selectedStudents.ToList())
                    {
                        MissingStudents.Remove(student);
                    }
                    // Rebuilding drops option values that only the removed students had, and
                    // refreshes FilteredStudents and the count.
                    PopulateFilterOptions();
                    MessageBox.Show($"Successfully added {selectedStudents.Count} student(s) to term.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    // On failure nothing is removed and the selection stays, so the same rows can
                    // be sent again.
                    MessageBox.Show(response.Message ?? "No selected students were added to term.", "Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"{ex.Message}", "Error adding students", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Uses the same selection and de-duplication rules as adding. Every entry is sent with
        /// status "INACTIVE", and a stream of "All" is also sent as null.
        /// </summary>
        private async void ExecuteExcludeSelectedFromTerm(object parameter)
        {
            var selectedStudents = FilteredStudents
                .Where(s => s.IsSelected && !string.IsNullOrWhiteSpace(s.StudentNumber))
                .GroupBy(s => s.StudentNumber.Trim(), StringComparer.OrdinalIgnoreCase)
                .Select(g => g.First())
                .ToList();
            if (!selectedStudents.Any())
            {
                MessageBox.Show("Please select students to exclude from this term.", "No Selection", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                var apiClient = StudentsBasicApiClient.CreateDefault();
                var request = new ExcludeStudentFromTermDTO
                {
                    AcademicYear = _year,
                    Term = _term,
                    Class = _class,
                    Stream = string.IsNullOrWhiteSpace(_stream) || _stream == "All" ? null : _stream,
                    Students = selectedStudents.Select(s => new AddStudentToTermItemDTO
                    {
                        StudentNumber = s.StudentNumber.Trim(),
                        PaymentCode = string.IsNullOrWhiteSpace(s.PaymentCode) ? null : s.PaymentCode,
                        Category = string.IsNullOrWhiteSpace(s.Category) ? null : s.Category,
                        Section = string.IsNullOrWhiteSpace(s.Section) ? null : s.Section,
                        Status = "INACTIVE"
                    }).ToList()
                };

                var response = await apiClient.ExcludeStudentFromTermAsync(request);
                if (response.Success)
                {
                    // Remove selected students from the dialog list
                    foreach (var student in selectedStudents.ToList())
                    {
                        MissingStudents.Remove(student);
                    }
                    PopulateFilterOptions();
                    MessageBox.Show($"Successfully excluded {selectedStudents.Count} student(s).", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    // As with adding, a failed response leaves the list and selection unchanged.
                    MessageBox.Show(response.Message ?? "Failed to exclude students.", "Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"{ex.Message}", "Error excluding students", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Reports a true dialog result whenever this button closes the window, whether or not any
        /// students were added or excluded.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Casts the command parameter to T before calling the delegates; without a canExecute
        /// delegate the command is always enabled.
        /// </summary>
        public class RelayCommand<T> : ICommand
        {
            private readonly Action<T> _execute;
            private readonly Func<T, bool>? _canExecute;

            public RelayCommand(Action<T> execute, Func<T, bool>? canExecute = null)
            {
                _execute = execute;
                _canExecute = canExecute;
            }

            public event EventHandler? CanExecuteChanged
            {
                // Hooking CommandManager.RequerySuggested lets WPF re-ask CanExecute on its own
                // after input or focus changes, without the command raising the event itself.
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }

            /// <summary>
            /// With T as object, as in the three commands here, any parameter including null passes
            /// the cast.
            /// </summary>
            public bool CanExecute(object? parameter) => _canExecute?.Invoke((T)parameter!) ?? true;
            public void Execute(object? parameter) => _execute((T)parameter!);
        }
    }
}
