/*
 * Parent view model for the assessment screen. It owns the basic and subjects child view models,
 * keeps their year, term and class in step with its own pickers, and holds the list of subject
 * codes for the selected class. Every change to year, term, class or stream starts
 * RefreshSubjectOptionsAsync without awaiting it, and a subject code in UserSession locks that
 * list to the one code. Load, refresh and export act on the object in CurrentViewModel, reaching
 * unknown view models through reflection, and fall back to the basic child when none is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using ObvoTix.Services;
using ObvoTix.DTOs;
using System.Windows;
using ObvoTix.Models;
using ObvoTix.ViewModels;
using System.Windows.Input;

namespace ObvoTix.ViewModels
{
    public class AssessmentViewModel : INotifyPropertyChanged
    {
        private object? _currentViewModel;

        // Parent-level property changed event
        public event PropertyChangedEventHandler? PropertyChanged;

        // Raises parent-level property change notifications
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Imported rows are handed straight to the basic child view model.
        /// </summary>
        public async Task ApplyImportedRowsAsync(List<AssessmentBasicModel> rows)
        {
            await BasicViewModel.ApplyImportedRowsAsync(rows);
        }

        #region Child ViewModels

        /// <summary>
        /// Both children are created along with the parent, and their setters ignore reassignment
        /// of the same instance.
        /// </summary>
        private AssessmentBasicViewModel _basicViewModel = new AssessmentBasicViewModel();
        public AssessmentBasicViewModel BasicViewModel
        {
            get => _basicViewModel;
            set
            {
                if (ReferenceEquals(_basicViewModel, value)) return;
                _basicViewModel = value;
                OnPropertyChanged(nameof(BasicViewModel));
            }
        }

        private AssessmentSubjectsViewModel _subjectsViewModel = new AssessmentSubjectsViewModel();
        public AssessmentSubjectsViewModel SubjectsViewModel
        {
            get => _subjectsViewModel;
            set
            {
                if (ReferenceEquals(_subjectsViewModel, value)) return;
                _subjectsViewModel = value;
                OnPropertyChanged(nameof(SubjectsViewModel));
            }
        }

        #endregion
        
        public PickerDataService PickerDataService { get; } = new PickerDataService();
        private string _selectedYear = string.Empty;
        private string _selectedTerm = string.Empty;
        private string _selectedClass = string.Empty;
        private string _selectedStream = string.Empty;
        private string _selectedSubject = string.Empty;
        private ObservableCollection<string> _subjectOptions = new ObservableCollection<string>();

        /// <summary>
        /// A change is forwarded to both children before the subject list is refreshed; setting the
        /// same value again does nothing.
        /// </summary>
        public string SelectedYear
        {
            get => _selectedYear;
            set
            {
                if (_selectedYear == value) return;
                _selectedYear = value;
                OnPropertyChanged(nameof(SelectedYear));
                BasicViewModel.SelectedYear = value;
                SubjectsViewModel.SelectedYear = value;
                _ = RefreshSubjectOptionsAsync();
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
                BasicViewModel.SelectedTerm = value;
                SubjectsViewModel.SelectedTerm = value;
                _ = RefreshSubjectOptionsAsync();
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
                BasicViewModel.SelectedClass = value;
                SubjectsViewModel.SelectedClass = value;
                _ = RefreshSubjectOptionsAsync();
            }
        }

        /// <summary>
        /// Stream goes only to the basic child, but it still narrows the subject lookup.
        /// </summary>
        public string SelectedStream
        {
            get => _selectedStream;
            set
            {
                if (_selectedStream == value) return;
                _selectedStream = value;
                OnPropertyChanged(nameof(SelectedStream));
                BasicViewModel.SelectedStream = value;
                _ = RefreshSubjectOptionsAsync();
            }
        }

        /// <summary>
        /// Stored trimmed and upper-cased, with null treated as empty, so " bio " and "BIO" count
        /// as the same value and raise no second notification.
        /// </summary>
        public string SelectedSubject
        {
            get => _selectedSubject;
            set
            {
                var normalized = (value ?? string.Empty).Trim().ToUpperInvariant();
                if (_selectedSubject == normalized) return;
                _selectedSubject = normalized;
                OnPropertyChanged(nameof(SelectedSubject));
            }
        }

        public ObservableCollection<string> SubjectOptions
        {
            get => _subjectOptions;
            set
            {
                _subjectOptions = value;
                OnPropertyChanged(nameof(SubjectOptions));
            }
        }

        /// <summary>
        /// Compared by reference. IsFilterVisible and CurrentSearchText are announced again because
        /// both are derived from this object.
        /// </summary>
        public object? CurrentViewModel
        {
            get => _currentViewModel;
            set
            {
                if (_currentViewModel == value) return;
                _currentViewModel = value;
                OnPropertyChanged(nameof(CurrentViewModel));
                OnPropertyChanged(nameof(IsFilterVisible));
                OnPropertyChanged(nameof(CurrentSearchText));
            }
        }

        /// <summary>
        /// Decided by the type's simple name, so only a view model named EnrollmentViewModel hides
        /// the filters; with no view set they are shown.
        /// </summary>
        public bool IsFilterVisible
        {
            get => CurrentViewModel == null || CurrentViewModel.GetType().Name != "EnrollmentViewModel";
        }

        /// <summary>
        /// Reads and writes the search text of an enrollment view model. For any other view the
        /// getter returns an empty string and the setter drops the value without notice.
        /// </summary>
        public string CurrentSearchText
        {
            get => (CurrentViewModel as EnrollmentViewModel)?.SearchText ?? "";
            set
            {
                if (CurrentViewModel is EnrollmentViewModel vm)
                {
                    vm.SearchText = value;
                    OnPropertyChanged(nameof(CurrentSearchText));
                }
            }
        }

        #region Commands
        public ICommand LoadCommand { get; }
        public ICommand RefreshCommand { get; }
        #endregion

        public event Action? NavigateToNewStudentRequested;
        public event Action? NavigateToDataGridRequested;

        #region Commands
        public ICommand NavigateToDataGridCommand { get; }
        public ICommand ExportPdfCommand { get; }
        #endregion
        // Constructor
        public AssessmentViewModel()
        {
            // Each assignment runs the setter, which forwards to the children and starts a subject
            // refresh whenever the default differs from the empty starting value. The explicit
            // child assignments below repeat that forwarding, so the children match even when a
            // setter returned early.
            SelectedYear = PickerDataService.DefaultYear;
            SelectedTerm = PickerDataService.DefaultTerm;
            SelectedClass = PickerDataService.DefaultClass;
            BasicViewModel.SelectedYear = SelectedYear;
            BasicViewModel.SelectedTerm = SelectedTerm;
            BasicViewModel.SelectedClass = SelectedClass;
            SubjectsViewModel.SelectedYear = SelectedYear;
            SubjectsViewModel.SelectedTerm = SelectedTerm;
            SubjectsViewModel.SelectedClass = SelectedClass;

            LoadCommand = new RelayCommand(async () => await LoadAsync());
            RefreshCommand = new RelayCommand(async () => await LoadAsync());
            NavigateToDataGridCommand = new RelayCommand(() => NavigateToDataGridRequested?.Invoke());
            ExportPdfCommand = new RelayCommand(async () => await ExportPdfAsync());

            // A session subject code fixes the list to that single normalized code; otherwise a
            // refresh is started and not awaited.
            if (!string.IsNullOrWhiteSpace(UserSession.SubjectCode))
            {
                SelectedSubject = UserSession.SubjectCode!;
                SubjectOptions = new ObservableCollection<string> { SelectedSubject };
            }
            else
            {
                _ = RefreshSubjectOptionsAsync();
            }
        }

        /// <summary>
        /// Picks how to load from the current view. From the new-student form it asks the host to
        /// show the grid and reloads the basic data. For any other view it pushes the five filter
        /// values by reflection and runs that view's LoadCommand if it has one; with no view set it
        /// loads the basic data.
        /// </summary>
        private async Task LoadAsync()
        {
            if (CurrentViewModel is not null && CurrentViewModel.GetType().Name == "NewStudentViewModel")
            {
                NavigateToDataGridRequested?.Invoke();
                await BasicViewModel.LoadDataAsync();
                return;
            }

            if (CurrentViewModel is not null)
            {
                SetIfExists(CurrentViewModel, "SelectedYear",  SelectedYear);
                SetIfExists(CurrentViewModel, "SelectedTerm",  SelectedTerm);
                SetIfExists(CurrentViewModel, "SelectedClass", SelectedClass);
                SetIfExists(CurrentViewModel, "SelectedStream", SelectedStream);
                SetIfExists(CurrentViewModel, "SelectedSubject", SelectedSubject);

                // LoadCommand is run without a can-execute check, and any task it starts is not
                // awaited here.
                var pi = CurrentViewModel.GetType().GetProperty("LoadCommand");
                if (pi?.GetValue(CurrentViewModel) is ICommand cmd)
                    cmd.Execute(null);
            }
            else
            {
                await BasicViewModel.LoadDataAsync();
            }
        }

        // PDF Export Command Method
        private async Task ExportPdfAsync()
        {
            // Check if current viewmodel is Enrollment
            if (CurrentViewModel is EnrollmentViewModel enrollmentVM)
            {
                // Export is handed to the enrollment view's own command; any other view gets an
                // information box instead.
                enrollmentVM.ExportPdfCommand.Execute(null);
            }
            else
            {
                MessageBox.Show("PDF export is only available for Enrollment data", "Export", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }


        /// <summary>
        /// These pass-throughs read the basic child's values at the moment they are read; this
        /// class raises no change notice for them.
        /// </summary>
        public string StatusMessage => BasicViewModel.StatusMessage;
        public bool IsLoading => BasicViewModel.IsLoading;

        public async Task ShowToast(string message, string type = "info", int durationMs = 3000)
        {
            await BasicViewModel.ShowToast(message, type, durationMs);
        }

        /// <summary>
        /// Rebuilds the subject picker. Example: a reply of " bio", "BIO", a blank and "chem"
        /// becomes BIO, CHEM after trimming, upper-casing, dropping blanks, removing duplicates and
        /// sorting. A selection that is not in the new list moves to the first entry, or to empty
        /// when the list is empty.
        /// </summary>
        private async Task RefreshSubjectOptionsAsync()
        {
            if (!string.IsNullOrWhiteSpace(UserSession.SubjectCode))
            {
                SelectedSubject = UserSession.SubjectCode!.Trim().ToUpperInvariant();
                SubjectOptions = new ObservableCollection<string> { SelectedSubject };
                return;
            }

            try
            {
                // Without a year, term and class the lookup is skipped and the current list is
                // kept.
                if (string.IsNullOrWhiteSpace(SelectedYear) ||
                    string.IsNullOrWhiteSpace(SelectedTerm) ||
                    string.IsNullOrWhiteSpace(SelectedClass))
                {
                    return;
                }

                var subjects = await StudentsApiClient.CreateDefault()
                    .GetMarkSubjectsByClassAsync(SelectedYear, SelectedTerm, SelectedClass, SelectedStream);

                var list = subjects
                    .Select(s => (s.SubjectCode ?? string.Empty).Trim().ToUpperInvariant())
                    .Where(s => !string.IsNullOrWhiteSpace(s))
                    .Distinct()
                    .OrderBy(s => s)
                    .ToList();

                SubjectOptions = new ObservableCollection<string>(list);
                if (string.IsNullOrWhiteSpace(SelectedSubject) || !SubjectOptions.Contains(SelectedSubject))
                {
                    SelectedSubject = SubjectOptions.FirstOrDefault() ?? string.Empty;
                }
            }
            catch
            {
                // Keep existing options/defaults if subject endpoint fails.
                if (SubjectOptions.Count == 0)
                {
                    // Only an empty list is refilled, from the static picker subjects. These are
                    // normalized the same way but are neither de-duplicated nor sorted, and
                    // SelectedSubject is left as it was.
                    SubjectOptions = new ObservableCollection<string>(PickerDataService.Subjects.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim().ToUpperInvariant()));
                }
            }
        }

        /// <summary>
        /// Writes a public property by name only when it exists and is writable; otherwise nothing
        /// happens, so a view that lacks a given filter is left alone.
        /// </summary>
        private static void SetIfExists(object target, string propertyName, object value)
        {
            var pi = target.GetType().GetProperty(propertyName);
            if (pi is not null && pi.CanWrite)
                pi.SetValue(target, value);
        }
    }
}
