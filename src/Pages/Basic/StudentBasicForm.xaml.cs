/*
 * Shows an edit form for one student's basic and term details inside a host window.
 * LoadStudentData copies a StudentBasicClientModel into a new StudentBasicFormViewModel, attaches
 * save and cancel commands and makes it the data context. Saving validates the required fields,
 * then sends a master upsert followed by a term upsert through a new students API client, and
 * closes the host window with DialogResult true. Cancel closes it with false. The view model holds
 * the editable values along with IsSaving, SaveSuccess and StatusMessage for the form to bind to.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObvoTix.Helpers;
using ObvoTix.Models.Enrollment;
using ObvoTix.Services;
using ObvoTix.DTOs;

namespace ObvoTix.Pages.Basic
{
    public partial class StudentBasicForm : UserControl
    {
        /// <summary>
        /// Null until LoadStudentData runs; while it is null, SaveAsync returns at once.
        /// </summary>
        private StudentBasicFormViewModel? _viewModel;
        private int _studentTermId; // Track the StudentTermId for edit operations

        public StudentBasicForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each call replaces the whole view model and data context. A null student returns early
        /// and keeps the current ones.
        /// </summary>
        public void LoadStudentData(StudentBasicClientModel student)
        {
            if (student == null) return;
            
            _studentTermId = student.StudentTermId;

            // StudentNumber, the three names, AcademicYear, Term and Gender are copied as they
            // are, while the remaining text values turn null into an empty string.
            _viewModel = new StudentBasicFormViewModel
            {
                StudentTermId = student.StudentTermId,
                StudentNumber = student.StudentNumber,
                FirstName = student.FirstName,
                LastName = student.LastName,
                OtherName = student.OtherName,
                PaymentCode = student.PaymentCode ?? "",
                LIN = student.LIN ?? "",
                Username = student.Username ?? "",
                AcademicYear = student.AcademicYear,
                SelectedTerm = student.Term,
                SelectedClass = student.Class ?? "",
                SelectedStream = student.Stream ?? "",
                Section = student.Section ?? "",
                House = student.DefaultHouse ?? "",
                Status = student.Status ?? "",
                EntryDate = student.EntryDate,
                SelectedGender = student.Gender
            };

            // The can-execute predicate reports false while IsSaving is true. SaveAsync catches
            // its own exceptions, including validation failures, inside its try block.
            _viewModel.SaveCommand = new RelayCommand<object>(async _ => await SaveAsync(), _ => _viewModel is not null && !_viewModel.IsSaving);
            _viewModel.CancelCommand = new RelayCommand<object>(_ => Cancel(), null);

            DataContext = _viewModel;
        }

        private async Task SaveAsync()
        {
            if (_viewModel == null) return;

            try
            {
                // IsSaving is set before validation starts, and the finally block clears it on
                // every path, including a thrown validation error.
                _viewModel.IsSaving = true;
                _viewModel.StatusMessage = "Saving changes...";

                // Validate input
                if (string.IsNullOrWhiteSpace(_viewModel.StudentNumber))
                {
                    throw new InvalidOperationException("Student Number is required.");
                }

                if (string.IsNullOrWhiteSpace(_viewModel.AcademicYear))
                {
                    throw new InvalidOperationException("Academic Year is required.");
                }

                if (string.IsNullOrWhiteSpace(_viewModel.SelectedTerm))
                {
                    throw new InvalidOperationException("Term is required.");
                }

                if (string.IsNullOrWhiteSpace(_viewModel.SelectedClass))
                {
                    throw new InvalidOperationException("Class is required.");
                }

                // Create the API client
                var api = StudentsBasicApiClient.CreateDefault();

                // Create the DTO for StudentMaster (basic info)
                var studentDto = new StudentUpsertDto
                {
                    StudentNumber = _viewModel.StudentNumber,
                    EntryDate = _viewModel.EntryDate?.ToString("yyyy-MM-dd"),
                    FirstName = _viewModel.FirstName,
                    LastName = _viewModel.LastName,
                    OtherName = _viewModel.OtherName,
                    DefaultClass = _viewModel.SelectedClass,
                    DefaultStream = _viewModel.SelectedStream,
                    DefaultHouse = _viewModel.House,
                    PaymentCode = _viewModel.PaymentCode,
                    Gender = _viewModel.SelectedGender,
                    LIN = _viewModel.LIN,
                    Section = _viewModel.Section,
                    Username = _viewModel.Username
                };

                // Create the DTO for StudentTerm (term-specific info)
                var termDto = new UpsertStudentTermRequestDTO
                {
                    StudentTermId = _viewModel.StudentTermId,
                    StudentNumber = _viewModel.StudentNumber,
                    AcademicYear = _viewModel.AcademicYear,
                    Term = _viewModel.SelectedTerm,
                    Class = _viewModel.SelectedClass,
                    Stream = _viewModel.SelectedStream,
                    Section = _viewModel.Section,
                    House = _viewModel.House,
                    Status = _viewModel.Status
                };

                // Save to API - first update student master
                await api.UpsertBasicStudentAsync(studentDto);
                
                // Then update the term
                await api.UpsertStudentTermAsync(termDto);

                _viewModel.StatusMessage = "Changes saved successfully!";
                _viewModel.SaveSuccess = true;

                // Close the window/dialog
                CloseDialog(true);
            }
            catch (Exception ex)
            {
                _viewModel.StatusMessage = $"Error saving: {ex.Message}";
                MessageBox.Show($"Failed to save changes: {ex.Message}", "Save Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                _viewModel.IsSaving = false;
            }
        }

        private void Cancel()
        {
            CloseDialog(false);
        }

        /// <summary>
        /// Window.GetWindow returns null when the control is not hosted in a window, and then
        /// nothing closes. WPF allows DialogResult to be set only on a window shown with ShowDialog
        /// and throws otherwise.
        /// </summary>
        private void CloseDialog(bool success)
        {
            // Find parent window and close it
            var parentWindow = Window.GetWindow(this);
            if (parentWindow != null)
            {
                parentWindow.DialogResult = success;
                parentWindow.Close();
            }
        }
    }

    // ViewModel for StudentBasicForm
    public class StudentBasicFormViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        private int _studentTermId;
        private string _studentNumber = string.Empty;
        private string _firstName = string.Empty;
        private string _lastName = string.Empty;
        private string _otherName = string.Empty;
        private string _paymentCode = string.Empty;
        private string _lin = string.Empty;
        private string _year = string.Empty;
        private string _username = string.Empty;
        private string _selectedTerm = string.Empty;
        private string _selectedClass = string.Empty;
        private string _selectedStream = string.Empty;
        private string _section = string.Empty;
        private string _house = string.Empty;
        private string _status = string.Empty;
        private DateTime? _entryDate;
        private string _selectedGender = string.Empty;
        private bool _isSaving;
        private bool _saveSuccess;
        private string _statusMessage = string.Empty;

        /// <summary>
        /// Created with each view model instance and exposed read-only.
        /// </summary>
        public PickerDataService PickerDataService { get; } = new();

        public int StudentTermId
        {
            get => _studentTermId;
            set { _studentTermId = value; OnPropertyChanged(nameof(StudentTermId)); }
        }

        public string StudentNumber
        {
            get => _studentNumber;
            set { _studentNumber = value; OnPropertyChanged(nameof(StudentNumber)); }
        }

        public string FirstName
        {
            get => _firstName;
            set { _firstName = value; OnPropertyChanged(nameof(FirstName)); }
        }

        public string LastName
        {
            get => _lastName;
            set { _lastName = value; OnPropertyChanged(nameof(LastName)); }
        }

        public string OtherName
        {
            get => _otherName;
            set { _otherName = value; OnPropertyChanged(nameof(OtherName)); }
        }

        public string PaymentCode
        {
            get => _paymentCode;
            set { _paymentCode = value; OnPropertyChanged(nameof(PaymentCode)); }
        }

        public string LIN
        {
            get => _lin;
            set { _lin = value; OnPropertyChanged(nameof(LIN)); }
        }

        public string Username
        {
            get => _username;
            set { _username = value; OnPropertyChanged(nameof(Username)); }
        }

        public string AcademicYear
        {
            get => _year;
            set { _year = value; OnPropertyChanged(nameof(AcademicYear)); }
        }

        /// <summary>
        /// Term and SelectedTerm share the _selectedTerm field, so writing either one changes both.
        /// Each setter announces only its own name, so a binding to Term is not told when
        /// SelectedTerm is set.
        /// </summary>
        public string Term
        {
            get => _selectedTerm;
            set { _selectedTerm = value; OnPropertyChanged(nameof(Term)); }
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

        public string SelectedStream
        {
            get => _selectedStream;
            set { _selectedStream = value; OnPropertyChanged(nameof(SelectedStream)); }
        }

        public string Section
        {
            get => _section;
            set { _section = value; OnPropertyChanged(nameof(Section)); }
        }

        public string House
        {
            get => _house;
            set { _house = value; OnPropertyChanged(nameof(House)); }
        }

        public string Status
        {
            get => _status;
            set { _status = value; OnPropertyChanged(nameof(Status)); }
        }

        public DateTime? EntryDate
        {
            get => _entryDate;
            set { _entryDate = value; OnPropertyChanged(nameof(EntryDate)); }
        }

        public string SelectedGender
        {
            get => _selectedGender;
            set { _selectedGender = value; OnPropertyChanged(nameof(SelectedGender)); }
        }

        /// <summary>
        /// Both commands stay null until LoadStudentData assigns them after the view model is
        /// built.
        /// </summary>
        public System.Windows.Input.ICommand? SaveCommand { get; set; }
        public System.Windows.Input.ICommand? CancelCommand { get; set; }

        public bool IsSaving
        {
            get => _isSaving;
            set { _isSaving = value; OnPropertyChanged(nameof(IsSaving)); }
        }

        public bool SaveSuccess
        {
            get => _saveSuccess;
            set { _saveSuccess = value; OnPropertyChanged(nameof(SaveSuccess)); }
        }

        public string StatusMessage
        {
            get => _statusMessage;
            set { _statusMessage = value; OnPropertyChanged(nameof(StatusMessage)); }
        }

        /// <summary>
        /// Fixed at true and never raises a change notification.
        /// </summary>
        public bool IsFilterVisible => true;
    }
}
