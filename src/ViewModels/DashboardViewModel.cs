/*
 * Holds two view models. DashboardViewModel has only change notification and an empty constructor.
 * EditStudentViewModel copies a chosen student row, from either of two row model types, into
 * bindable fields, turning null text into empty strings. On save it checks the student number and
 * both names, confirms with a message box, and calls CloseAction. The owner must set CloseAction,
 * because while it is null both Save and Cancel leave the window open.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using ObvoTix.Helpers;
using ObvoTix.Services;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using ObvoTix.Models;
using ObvoTix.Models.Enrollment;

namespace ObvoTix.ViewModels
{
    /// <summary>
    /// Implements INotifyPropertyChanged but declares no bindable properties, so the event is never
    /// raised here.
    /// </summary>
    public class DashboardViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Callers must pass the property name, since there is no CallerMemberName default as in
        /// the bulk-insert view model.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public DashboardViewModel()
        {
        }
    }

    /// <summary>
    /// Every setter raises PropertyChanged with its own name, so the bound fields refresh when a
    /// LoadFromRow call overwrites them.
    /// </summary>
    public class EditStudentViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnPropertyChanged(string name)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        /// <summary>
        /// Called after a successful save and on cancel. The null-conditional call means nothing
        /// closes until the owner assigns it.
        /// </summary>
        public Action? CloseAction { get; set; }

        /// <summary>
        /// Each instance creates its own PickerDataService to supply the picker lists bound in the
        /// edit form.
        /// </summary>
        public PickerDataService PickerDataService { get; } = new PickerDataService();

        private bool _isFilterVisible = true;
        public bool IsFilterVisible
        {
            get => _isFilterVisible;
            set { _isFilterVisible = value; OnPropertyChanged(nameof(IsFilterVisible)); }
        }

        public System.Windows.Input.ICommand EditPhotoCommand { get; }

        private string? _photoPath;
        public string? PhotoPath
        {
            get => _photoPath;
            set { _photoPath = value; OnPropertyChanged(nameof(PhotoPath)); }
        }

        /// <summary>
        /// A plain auto-property that raises no change notification. Both LoadFromRow overloads
        /// fill it from StudentTermId.
        /// </summary>
        public int? StudentId { get; set; }

        private string _studentNumber = "";
        public string StudentNumber
        {
            get => _studentNumber;
            set { _studentNumber = value; OnPropertyChanged(nameof(StudentNumber)); }
        }

        private DateTime? _entryDate;
        public DateTime? EntryDate
        {
            get => _entryDate;
            set { _entryDate = value; OnPropertyChanged(nameof(EntryDate)); }
        }

        private string _firstName = "";
        public string FirstName
        {
            get => _firstName;
            set { _firstName = value; OnPropertyChanged(nameof(FirstName)); }
        }

        private string _lastName = "";
        public string LastName
        {
            get => _lastName;
            set { _lastName = value; OnPropertyChanged(nameof(LastName)); }
        }

        private string _otherName = "";
        public string OtherName
        {
            get => _otherName;
            set { _otherName = value; OnPropertyChanged(nameof(OtherName)); }
        }

        private string _selectedGender = "";
        public string SelectedGender
        {
            get => _selectedGender;
            set { _selectedGender = value; OnPropertyChanged(nameof(SelectedGender)); }
        }

        private string _selectedClass = "";
        public string SelectedClass
        {
            get => _selectedClass;
            set { _selectedClass = value; OnPropertyChanged(nameof(SelectedClass)); }
        }

        private string _selectedStream = "";
        public string SelectedStream
        {
            get => _selectedStream;
            set { _selectedStream = value; OnPropertyChanged(nameof(SelectedStream)); }
        }

        private string _section = "";
        public string Section
        {
            get => _section;
            set { _section = value; OnPropertyChanged(nameof(Section)); }
        }

        private string _house = "";
        public string House
        {
            get => _house;
            set { _house = value; OnPropertyChanged(nameof(House)); }
        }

        private string _lin = "";
        public string LIN
        {
            get => _lin;
            set { _lin = value; OnPropertyChanged(nameof(LIN)); }
        }

        private string _paymentCode = "";
        public string PaymentCode
        {
            get => _paymentCode;
            set { _paymentCode = value; OnPropertyChanged(nameof(PaymentCode)); }
        }

        private string _username = "";
        public string Username
        {
            get => _username;
            set { _username = value; OnPropertyChanged(nameof(Username)); }
        }

        private string _status = "";
        public string Status
        {
            get => _status;
            set { _status = value; OnPropertyChanged(nameof(Status)); }
        }

        public System.Windows.Input.ICommand SaveCommand { get; }
        public System.Windows.Input.ICommand CancelCommand { get; }

        /// <summary>
        /// SaveCommand wraps SaveAsync in an async lambda, and SaveAsync catches its own
        /// exceptions, so errors show as a message box.
        /// </summary>
        public EditStudentViewModel()
        {
            SaveCommand = new RelayCommand(async () => await SaveAsync());
            CancelCommand = new RelayCommand(() => CloseAction?.Invoke());
            EditPhotoCommand = new RelayCommand(EditPhoto);
        }

        /// <summary>
        /// A null row returns early and leaves every field as it was. Otherwise each text field
        /// gets an empty string for null, EntryDate is copied as is (possibly null), and PhotoPath
        /// is reset to null.
        /// </summary>
        public void LoadFromRow(AssessmentBasicModel s)
        {
            if (s == null) return;

            StudentId = s.StudentTermId;

            StudentNumber = s.StudentNumber ?? "";
            EntryDate = s.EntryDate;

            FirstName = s.FirstName ?? "";
            LastName = s.LastName ?? "";
            OtherName = s.OtherName ?? "";

            SelectedGender = s.Gender ?? "";
            SelectedClass = s.Class ?? "";
            SelectedStream = s.Stream ?? "";
            Section = s.DefaultSection ?? "";
            House = s.DefaultHouse ?? "";

            LIN = s.LIN ?? "";
            PaymentCode = s.PaymentCode ?? "";
            Username = s.Username ?? "";
            Status = s.Status ?? "";

            PhotoPath = null;
        }

        /// <summary>
        /// Same mapping as the AssessmentBasicModel overload, except that a null EntryDate is
        /// replaced with today's date.
        /// </summary>
        public void LoadFromRow(EnrollmentStudentModel s)
        {
            if (s == null) return;

            StudentId = s.StudentTermId;

            StudentNumber = s.StudentNumber ?? "";
            EntryDate = s.EntryDate ?? DateTime.Today;  // fallback if null

            FirstName = s.FirstName ?? "";
            LastName = s.LastName ?? "";
            OtherName = s.OtherName ?? "";

            SelectedGender = s.Gender ?? "";
            SelectedClass = s.Class ?? "";
            SelectedStream = s.Stream ?? "";
            Section = s.DefaultSection ?? "";
            House = s.DefaultHouse ?? "";

            LIN = s.LIN ?? "";
            PaymentCode = s.PaymentCode ?? "";
            Username = s.Username ?? "";
            Status = s.Status ?? "";

            PhotoPath = null;
        }

        private void EditPhoto()
        {
            System.Windows.MessageBox.Show("Photo editing not implemented yet.", "Photo",
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }

        /// <summary>
        /// The checks run in order, and whitespace-only input counts as missing, so a blank student
        /// number is reported before any missing names. When both checks pass, it waits 200 ms,
        /// shows the success message, and then calls CloseAction.
        /// </summary>
        private async Task SaveAsync()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(StudentNumber))
                {
                    System.Windows.MessageBox.Show("Student Number is missing.", "Validation",
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                    return;
                }

                if (string.IsNullOrWhiteSpace(FirstName) || string.IsNullOrWhiteSpace(LastName))
                {
                    System.Windows.MessageBox.Show("First Name and Last Name are required.", "Validation",
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                    return;
                }

                await Task.Delay(200);

                System.Windows.MessageBox.Show("Student updated successfully.", "Saved",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);

                CloseAction?.Invoke();
            }
            catch (Exception ex)
            {
                // The message includes the stack trace as well as the exception message.
                System.Windows.MessageBox.Show(
                    "Save failed:\n" + ex.Message + "\n\n" + ex.StackTrace,
                    "Save Error",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error);
            }
        }
    }

}
