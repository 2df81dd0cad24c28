/*
 * Hosts a student-term editing panel. LoadStudentData copies a student model into a fresh
 * AssessmentBasicFormViewModel, wires its Save and Cancel commands back to this control, and makes
 * it the DataContext so the bindings see it. Saving builds an UpsertStudentTermRequestDTO from the
 * view model's stream, section, house, status and SUB8 to SUB18 values and sends it through a
 * StudentsApiClient. On success it closes the hosting window with DialogResult true, and Cancel
 * closes it with false. The view model raises PropertyChanged on every setter call, and its
 * IsSaving flag brackets each save.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ObvoTix.Models;
using ObvoTix.DTOs;
using ObvoTix.Services;
using ObvoTix.Helpers;

namespace ObvoTix.Assessment
{
    public partial class AssessmentBasicForm : UserControl
    {
        /// <summary>
        /// Null until LoadStudentData runs with a non-null student; SaveAsync and the Save
        /// command's canExecute both check it.
        /// </summary>
        private AssessmentBasicFormViewModel? _viewModel;
        /// <summary>
        /// Kept apart from the view model's StudentTermId; SaveAsync sends this field, so later
        /// edits to the view model property do not change which record is saved.
        /// </summary>
        private int _studentTermId;
        
        public AssessmentBasicForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be called before the form is usable, because the commands and the DataContext are
        /// only set here. A null student leaves any earlier view model and DataContext in place.
        /// Each call replaces the view model, so the bindings switch to the new instance.
        /// </summary>
        public void LoadStudentData(ObvoTix.Models.AssessmentBasicModel student)
        {
            if (student == null) return;

            _studentTermId = student.StudentTermId;

            // Nullable text fields fall back to an empty string: a student with Class null shows
            // SelectedClass as "". SUB8 to SUB18 are not set here and start as null.
            _viewModel = new AssessmentBasicFormViewModel
            {
                StudentTermId = student.StudentTermId,
                StudentNumber = student.StudentNumber,
                FirstName = student.FirstName,
                LastName = student.LastName,
                OtherName = student.OtherName,
                PaymentCode = student.PaymentCode ?? "",
                LIN = student.LIN,
                Username = student.Username,
                Year = student.Year,
                SelectedTerm = student.Term,
                SelectedClass = student.Class ?? "",
                SelectedStream = student.Stream ?? "",
                Section = student.Section ?? "",
                House = student.DefaultHouse ?? "",
                Status = student.Status ?? "",
                EntryDate = student.EntryDate,
                SelectedGender = student.Gender
            };
            
            // The async lambda makes the command fire-and-forget, and SaveAsync catches its own
            // exceptions so none escape through it. canExecute blocks a second save while IsSaving
            // is true.
            _viewModel.SaveCommand = new RelayCommand<object>(
                execute: async _ => await SaveAsync(),
                canExecute: _ => _viewModel != null && !_viewModel.IsSaving
            );
            
            _viewModel.CancelCommand = new RelayCommand<object>(execute: _ => Cancel());
            
            DataContext = _viewModel;
        }

        /// <summary>
        /// Sets IsSaving and the status text, sends the upsert, then closes the dialog as
        /// successful. On any exception it shows the message both in the status text and in a
        /// message box, and leaves the window open.
        /// </summary>
        private async Task SaveAsync()
        {
            if (_viewModel == null) return;

            try
            {
                _viewModel.IsSaving = true;
                _viewModel.StatusMessage = "Saving changes...";

                // A new client is created for each save rather than held by the control.
                var apiClient = StudentsApiClient.CreateDefault();
                
                // Only stream, section, house, status and the SUB fields are sent; name, number,
                // class, term and gender are shown in the form but are not part of the request.
                var dto = new UpsertStudentTermRequestDTO
                {
                    StudentTermId = _studentTermId,
                    Stream = _viewModel.SelectedStream,
                    Section = _viewModel.Section,
                    House = _viewModel.House,
                    Status = _viewModel.Status,
                    SUB8 = _viewModel.SUB8,
                    SUB9 = _viewModel.SUB9,
                    SUB10 = _viewModel.SUB10,
                    SUB11 = _viewModel.SUB11,
                    SUB12 = _viewModel.SUB12,
                    SUB13 = _viewModel.SUB13,
                    SUB14 = _viewModel.SUB14,
                    SUB15 = _viewModel.SUB15,
                    SUB16 = _viewModel.SUB16,
                    SUB17 = _viewModel.SUB17,
                    SUB18 = _viewModel.SUB18
                };

                await apiClient.UpsertStudentTermAsync(dto);
                
                _viewModel.StatusMessage = "Changes saved successfully!";
                _viewModel.SaveSuccess = true;
                
                // Called inside the try, so an exception while closing, such as setting
                // DialogResult on a window not opened with ShowDialog, is reported as a save
                // error.
                CloseDialog(true);
            }
            catch (Exception ex)
            {
                _viewModel.StatusMessage = $"Error saving: {ex.Message}";
                MessageBox.Show($"Failed to save changes: {ex.Message}", "Save Error", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs even after the window has closed, so the flag is cleared on success and on
                // failure alike.
                _viewModel.IsSaving = false;
            }
        }

        private void Cancel()
        {
            CloseDialog(false);
        }

        /// <summary>
        /// Window.GetWindow returns null when the control is not hosted in a window; in that case
        /// nothing is closed and no result is set.
        /// </summary>
        private void CloseDialog(bool success)
        {
            var window = Window.GetWindow(this);
            if (window != null)
            {
                window.DialogResult = success;
                window.Close();
            }
        }
    }

    /// <summary>
    /// Bindable state for the form; every setter raises PropertyChanged even when the new value
    /// equals the old one.
    /// </summary>
    public class AssessmentBasicFormViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        private int _studentTermId;
        public int StudentTermId { get => _studentTermId; set { _studentTermId = value; OnPropertyChanged(nameof(StudentTermId)); } }

        private string _studentNumber = string.Empty;
        public string StudentNumber { get => _studentNumber; set { _studentNumber = value; OnPropertyChanged(nameof(StudentNumber)); } }

        private string _firstName = string.Empty;
        public string FirstName { get => _firstName; set { _firstName = value; OnPropertyChanged(nameof(FirstName)); } }

        private string _lastName = string.Empty;
        public string LastName { get => _lastName; set { _lastName = value; OnPropertyChanged(nameof(LastName)); } }

        private string _otherName = string.Empty;
        public string OtherName { get => _otherName; set { _otherName = value; OnPropertyChanged(nameof(OtherName)); } }

        private string _paymentCode = string.Empty;
        public string PaymentCode { get => _paymentCode; set { _paymentCode = value; OnPropertyChanged(nameof(PaymentCode)); } }

        private string _lin = string.Empty;
        public string LIN { get => _lin; set { _lin = value; OnPropertyChanged(nameof(LIN)); } }

        private string _username = string.Empty;
        public string Username { get => _username; set { _username = value; OnPropertyChanged(nameof(Username)); } }

        private string _year = string.Empty;
        public string Year { get => _year; set { _year = value; OnPropertyChanged(nameof(Year)); } }

        private string _selectedTerm = string.Empty;
        public string SelectedTerm { get => _selectedTerm; set { _selectedTerm = value; OnPropertyChanged(nameof(SelectedTerm)); } }

        private string _selectedClass = string.Empty;
        public string SelectedClass { get => _selectedClass; set { _selectedClass = value; OnPropertyChanged(nameof(SelectedClass)); } }

        private string _selectedStream = string.Empty;
        public string SelectedStream { get => _selectedStream; set { _selectedStream = value; OnPropertyChanged(nameof(SelectedStream)); } }

        private string _section = string.Empty;
        public string Section { get => _section; set { _section = value; OnPropertyChanged(nameof(Section)); } }

        private string _house = string.Empty;
        public string House { get => _house; set { _house = value; OnPropertyChanged(nameof(House)); } }

        private string _status = string.Empty;
        public string Status { get => _status; set { _status = value; OnPropertyChanged(nameof(Status)); } }

        private DateTime? _entryDate;
        public DateTime? EntryDate { get => _entryDate; set { _entryDate = value; OnPropertyChanged(nameof(EntryDate)); } }

        private string _selectedGender = string.Empty;
        public string SelectedGender { get => _selectedGender; set { _selectedGender = value; OnPropertyChanged(nameof(SelectedGender)); } }

        /// <summary>
        /// SUB8 through SUB18 are nullable, unlike the other text fields, so unset values reach the
        /// request DTO as null.
        /// </summary>
        private string? _sub8;
        public string? SUB8 { get => _sub8; set { _sub8 = value; OnPropertyChanged(nameof(SUB8)); } }

        private string? _sub9;
        public string? SUB9 { get => _sub9; set { _sub9 = value; OnPropertyChanged(nameof(SUB9)); } }

        private string? _sub10;
        public string? SUB10 { get => _sub10; set { _sub10 = value; OnPropertyChanged(nameof(SUB10)); } }

        private string? _sub11;
        public string? SUB11 { get => _sub11; set { _sub11 = value; OnPropertyChanged(nameof(SUB11)); } }

        private string? _sub12;
        public string? SUB12 { get => _sub12; set { _sub12 = value; OnPropertyChanged(nameof(SUB12)); } }

        private string? _sub13;
        public string? SUB13 { get => _sub13; set { _sub13 = value; OnPropertyChanged(nameof(SUB13)); } }

        private string? _sub14;
        public string? SUB14 { get => _sub14; set { _sub14 = value; OnPropertyChanged(nameof(SUB14)); } }

        private string? _sub15;
        public string? SUB15 { get => _sub15; set { _sub15 = value; OnPropertyChanged(nameof(SUB15)); } }

        private string? _sub16;
        public string? SUB16 { get => _sub16; set { _sub16 = value; OnPropertyChanged(nameof(SUB16)); } }

        private string? _sub17;
        public string? SUB17 { get => _sub17; set { _sub17 = value; OnPropertyChanged(nameof(SUB17)); } }

        private string? _sub18;
        public string? SUB18 { get => _sub18; set { _sub18 = value; OnPropertyChanged(nameof(SUB18)); } }

        /// <summary>
        /// Assigned by AssessmentBasicForm.LoadStudentData after construction, so both are null on
        /// a view model built anywhere else.
        /// </summary>
        public System.Windows.Input.ICommand? SaveCommand { get; set; }
        public System.Windows.Input.ICommand? CancelCommand { get; set; }

        private bool _isSaving;
        public bool IsSaving { get => _isSaving; set { _isSaving = value; OnPropertyChanged(nameof(IsSaving)); } }

        /// <summary>
        /// Set to true only after the upsert call returns without throwing.
        /// </summary>
        private bool _saveSuccess;
        public bool SaveSuccess { get => _saveSuccess; set { _saveSuccess = value; OnPropertyChanged(nameof(SaveSuccess)); } }

        private string _statusMessage = string.Empty;
        public string StatusMessage { get => _statusMessage; set { _statusMessage = value; OnPropertyChanged(nameof(StatusMessage)); } }

        /// <summary>
        /// Constant true; it never raises PropertyChanged.
        /// </summary>
        public bool IsFilterVisible => true;
        /// <summary>
        /// Each view model gets its own PickerDataService instance, created when the view model is
        /// constructed.
        /// </summary>
        public PickerDataService PickerDataService { get; } = new PickerDataService();
    }
}
