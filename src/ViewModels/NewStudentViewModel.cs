/*
 * Backs a WPF form that creates or edits a student record: bound properties hold the form fields,
 * and three commands save, cancel or open a photo editor. The parameterless constructor prepares a
 * new record and fetches a proposed student number in the background. The two other constructors
 * copy an existing record and set edit mode, which switches the title, the button text and the SQL
 * used on save. Saving checks the required picker selections, takes a fresh sequence number for
 * new students, writes to asst_StudentMaster on a worker thread and closes the hosting window.
 * Setters with backing fields raise PropertyChanged only when the value actually changes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using ObvoTix.Services;
using ObvoTix.DTOs;
using ObvoTix.Models.Enrollment;

namespace ObvoTix.ViewModels
{
    /// <summary>
    /// The picker selections (SelectedGender, SelectedClass, SelectedStream) are separate from
    /// Gender, Class and Stream. The constructors copy the latter into the former once, and saving
    /// and photo editing read only the selections.
    /// </summary>
    public class NewStudentViewModel : INotifyPropertyChanged
    {
        // Edit mode fields
        private int? _studentId;
        /// <summary>
        /// Set through IsEditMode, whose setter refreshes the title and button text whenever the
        /// mode changes.
        /// </summary>
        private bool _isEditMode;

        // Default constructor for new students
        public NewStudentViewModel()
        {
            PickerDataService = new PickerDataService();
            SaveCommand = new RelayCommand(ExecuteSave);
            CancelCommand = new RelayCommand(ExecuteCancel);
            EditPhotoCommand = new RelayCommand(ExecuteEditPhoto);
            // Runs with IsEditMode false, so it sets the add-mode title and button text. These
            // equal the field initialisers, so no change event is raised.
            UpdateFormTitleAndButton();
            // Not awaited, so the constructor returns at once. StudentNumber is filled in, and
            // announced through PropertyChanged, when the query completes. Failures are handled
            // inside the method, so nothing escapes to the discarded task.
            _ = LoadNextStudentNumberAsync(); // async fire-and-forget

            // Gender, Class and Stream are still empty here, so the selections stay empty and
            // raise no change.
            SelectedGender = Gender;
            SelectedClass = Class;
            SelectedStream = Stream;
        }

        // Async method to load next student number
        private async Task LoadNextStudentNumberAsync()
        {
            // Any exception from opening the connection or running the query falls back to the
            // first number of the current year.
            try
            {
                // This number is only displayed. ExecuteSave asks the database again for new
                // students, so the saved number can differ if another row was added in the
                // meantime.
                StudentNumber = await GetNextStudentNumberAsync();
            }
            catch (Exception)
            {
                // Fallback - generate from current year
                var yearCode = DateTime.Now.Year.ToString().Substring(2);
                // yearCode is the last two digits of the four-digit year, giving the same pattern
                // that GetNextStudentNumberAsync builds when it finds no rows.
                StudentNumber = $"VHS-{yearCode}-0001";
            }
        }

        // Constructor for edit mode - accepts DTO
        internal NewStudentViewModel(StudentMasterClientDTOs student)
        {
            PickerDataService = new PickerDataService();
            SaveCommand = new RelayCommand(ExecuteSave);
            CancelCommand = new RelayCommand(ExecuteCancel);
            EditPhotoCommand = new RelayCommand(ExecuteEditPhoto);
            // Setting IsEditMode raises its change event and switches the title and button to edit
            // wording before any field is copied.
            IsEditMode = true;
            // Kept on the view model, but the UPDATE on save finds the row by StudentNumber.
            _studentId = student.StudentId;

            // Null values become empty strings, so validation and parameter code only handle blank
            // text. Only the names, class, stream and house are copied here; gender, section, LIN,
            // payment code and username keep their defaults.
            StudentNumber = student.StudentNumber ?? "";
            FirstName = student.FirstName ?? "";
            LastName = student.LastName ?? "";
            OtherName = student.OtherName ?? "";
            Class = student.DefaultClass ?? "";
            Stream = student.DefaultStream ?? "";
            // DefaultHouse writes the same backing field as House.
            DefaultHouse = student.DefaultHouse ?? "";

            // Repeats what the IsEditMode setter already did; the values match, so no events fire.
            UpdateFormTitleAndButton();

            // Gender is still empty with this constructor, so the user must pick a gender before
            // saving or editing the photo.
            SelectedGender = Gender;
            SelectedClass = Class;
            SelectedStream = Stream;
        }

        // Constructor for edit mode - accepts client model
        public NewStudentViewModel(StudentMasterClientModel student)
        {
            PickerDataService = new PickerDataService();
            SaveCommand = new RelayCommand(ExecuteSave);
            CancelCommand = new RelayCommand(ExecuteCancel);
            EditPhotoCommand = new RelayCommand(ExecuteEditPhoto);
            IsEditMode = true;
            _studentId = student.StudentId;

            StudentNumber = student.StudentNumber ?? "";
            FirstName = student.FirstName ?? "";
            LastName = student.LastName ?? "";
            OtherName = student.OtherName ?? "";
            Class = student.DefaultClass ?? "";
            Stream = student.DefaultStream ?? "";
            DefaultHouse = student.DefaultHouse ?? "";
            Username = student.Username ?? "";
            PaymentCode = student.PaymentCode ?? "";
            // This constructor also copies gender, so SelectedGender below starts out filled.
            Gender = student.Gender ?? "";
            LIN = student.LIN ?? "";
            // DefaultSection feeds Section; on save a blank Section is stored as DAY.
            Section = student.DefaultSection ?? "";

            UpdateFormTitleAndButton();

            SelectedGender = Gender;
            SelectedClass = Class;
            SelectedStream = Stream;
        }

        // Edit mode properties
        public bool IsEditMode
        {
            get => _isEditMode;
            set
            {
                if (_isEditMode != value)
                {
                    _isEditMode = value;
                    OnPropertyChanged(nameof(IsEditMode));
                    // Keeps FormTitle and SaveButtonText in step with the mode; each raises its
                    // own change event if its text changes.
                    UpdateFormTitleAndButton();
                }
            }
        }

        private string _formTitle = "Add New Student";
        public string FormTitle
        {
            get => _formTitle;
            set
            {
                if (_formTitle != value)
                {
                    _formTitle = value;
                    OnPropertyChanged(nameof(FormTitle));
                }
            }
        }

        private string _saveButtonText = "Save Student";
        public string SaveButtonText
        {
            get => _saveButtonText;
            set
            {
                if (_saveButtonText != value)
                {
                    _saveButtonText = value;
                    OnPropertyChanged(nameof(SaveButtonText));
                }
            }
        }

        public PickerDataService PickerDataService { get; set; }

        private void UpdateFormTitleAndButton()
        {
            // Both branches assign fixed text, and the add-mode strings match the initialisers of
            // _formTitle and _saveButtonText.
            if (IsEditMode)
            {
                FormTitle = "Edit Student";
                SaveButtonText = "Update Student";
            }
            else
            {
                FormTitle = "Add New Student";
                SaveButtonText = "Save Student";
            }
        }

        // Form Fields
        private string _studentNumber = string.Empty;
        private string _firstName = string.Empty;
        private string _lastName = string.Empty;
        private string _otherName = string.Empty;
        private string _gender = string.Empty;
        /// <summary>
        /// Formatted as text when the view model is created. The save query binds the current date
        /// instead of this value.
        /// </summary>
        private string _entryDate = DateTime.Now.ToString("yyyy-MM-dd");
        private string _house = string.Empty;
        private string _paymentCode = string.Empty;
        private string _lin = string.Empty;
        private string _section = string.Empty;
        /// <summary>
        /// Matches the fallback the save query applies to a blank category.
        /// </summary>
        private string _category = "REGULAR";
        private string _username = string.Empty;
        private string _class = string.Empty;
        private string _stream = string.Empty;
        private string _selectedStream = string.Empty;
        private string _selectedYear = DateTime.Now.Year.ToString();
        private string _photoPath = string.Empty;

        /// <summary>
        /// Filled by the background lookup or an edit constructor, and overwritten after a
        /// successful save with the number actually stored.
        /// </summary>
        public string StudentNumber
        {
            get => _studentNumber;
            set { if (_studentNumber != value) { _studentNumber = value; OnPropertyChanged(nameof(StudentNumber)); } }
        }

        public string FirstName
        {
            get => _firstName;
            set { if (_firstName != value) { _firstName = value; OnPropertyChanged(nameof(FirstName)); } }
        }

        public string LastName
        {
            get => _lastName;
            set { if (_lastName != value) { _lastName = value; OnPropertyChanged(nameof(LastName)); } }
        }

        public string OtherName
        {
            get => _otherName;
            set { if (_otherName != value) { _otherName = value; OnPropertyChanged(nameof(OtherName)); } }
        }

        public string Gender
        {
            get => _gender;
            set { if (_gender != value) { _gender = value; OnPropertyChanged(nameof(Gender)); } }
        }

        /// <summary>
        /// Backs SelectedGender, which is declared further down.
        /// </summary>
        private string _selectedGender = string.Empty;

        public string EntryDate
        {
            get => _entryDate;
            set { if (_entryDate != value) { _entryDate = value; OnPropertyChanged(nameof(EntryDate)); } }
        }

        public string House
        {
            get => _house;
            set { if (_house != value) { _house = value; OnPropertyChanged(nameof(House)); } }
        }

        /// <summary>
        /// Shares _house with House, so both read the same value, but each setter raises only its
        /// own property name. A binding to House is not told of changes made through DefaultHouse,
        /// and the reverse is also true.
        /// </summary>
        public string DefaultHouse
        {
            get => _house;
            set { if (_house != value) { _house = value; OnPropertyChanged(nameof(DefaultHouse)); } }
        }

        public string PaymentCode
        {
            get => _paymentCode;
            set { if (_paymentCode != value) { _paymentCode = value; OnPropertyChanged(nameof(PaymentCode)); } }
        }

        public string LIN
        {
            get => _lin;
            set { if (_lin != value) { _lin = value; OnPropertyChanged(nameof(LIN)); } }
        }

        public string Section
        {
            get => _section;
            set { if (_section != value) { _section = value; OnPropertyChanged(nameof(Section)); } }
        }

        public string Category
        {
            get => _category;
            set { if (_category != value) { _category = value; OnPropertyChanged(nameof(Category)); } }
        }

        public string Username
        {
            get => _username;
            set { if (_username != value) { _username = value; OnPropertyChanged(nameof(Username)); } }
        }

        public string Class
        {
            get => _class;
            set { if (_class != value) { _class = value; OnPropertyChanged(nameof(Class)); } }
        }

        public string Stream
        {
            get => _stream;
            set { if (_stream != value) { _stream = value; OnPropertyChanged(nameof(Stream)); } }
        }

        public string SelectedStream
        {
            get => _selectedStream;
            set { if (_selectedStream != value) { _selectedStream = value; OnPropertyChanged(nameof(SelectedStream)); } }
        }

        public string SelectedYear
        {
            get => _selectedYear;
            set { if (_selectedYear != value) { _selectedYear = value; OnPropertyChanged(nameof(SelectedYear)); } }
        }

        public string PhotoPath
        {
            get => _photoPath;
            set { if (_photoPath != value) { _photoPath = value; OnPropertyChanged(nameof(PhotoPath)); } }
        }

        public string SelectedGender
        {
            get => _selectedGender;
            set { if (_selectedGender != value) { _selectedGender = value; OnPropertyChanged(nameof(SelectedGender)); } }
        }
        
        private string _selectedClass = string.Empty;
        /// <summary>
        /// Required by ExecuteSave and ExecuteEditPhoto, and stored as DefaultClass.
        /// </summary>
        public string SelectedClass
        {
            get => _selectedClass;
            set { if (_selectedClass != value) { _selectedClass = value; OnPropertyChanged(nameof(SelectedClass)); } }
        }

        

        /// <summary>
        /// Auto-property with no change notification, so later assignments are not announced to the
        /// view.
        /// </summary>
        public bool IsFilterVisible { get; set; } = true;

        // Properties
        public ICommand SaveCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand EditPhotoCommand { get; }

        // Save Command
        private async void ExecuteSave()
        {
            // async void because it runs as a command handler and nothing awaits it; this catch
            // keeps save errors from escaping.
            try
            {
                // Checks the Selected* values bound to the pickers, as ExecuteEditPhoto does.
                if (string.IsNullOrWhiteSpace(FirstName) ||
                    string.IsNullOrWhiteSpace(LastName) ||
                    string.IsNullOrWhiteSpace(SelectedGender) ||
                    string.IsNullOrWhiteSpace(SelectedClass))
                {
                    MessageBox.Show("Please fill in First Name, Last Name, Gender, and Class.",
                        "Required Fields", MessageBoxButton.OK, MessageBoxImage.Warning);
                    // Nothing is written and the form stays open for correction.
                    return;
                }

                // Only generate a new student number for new students;
                // in edit mode the existing student number is preserved
                string studentNumber;
                
                // In edit mode the displayed number also selects the row that the UPDATE changes.
                if (IsEditMode)
                {
                    // Edit mode: use existing student number from the view model
                    studentNumber = StudentNumber;
                }
                else
                {
                    // New student: generate next available number
                    studentNumber = await GetNextStudentNumberAsync();
                }

                // Save to database
                await SaveStudentToDatabaseAsync(studentNumber);

                // Update UI with student number (for new students)
                StudentNumber = studentNumber;

                // Shown once SaveStudentToDatabaseAsync completes without throwing.
                MessageBox.Show("Student saved successfully!", "Success",
                    MessageBoxButton.OK, MessageBoxImage.Information);

                // Close form
                var window = Application.Current.Windows
                    .OfType<Window>()
                    .FirstOrDefault(w => w.Content is Enrollment.NewStudentForm);
                // Closes the first open window whose content is a NewStudentForm. If none matches,
                // FirstOrDefault yields null and nothing closes.
                window?.Close();
            }
            catch (Exception ex)
            {
                // The whole exception is formatted, so the message shows its type and stack trace
                // as well as its text.
                MessageBox.Show($"Error saving student:\n\n{ex}", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // Helper Methods
        private async Task<string> GetNextStudentNumberAsync()
        {
            // The blocking SqlClient calls run on a thread-pool thread so the UI stays responsive;
            // the number comes back through the awaited task.
            return await Task.Run(() =>
            {
                var connectionString = AppConfig.Config["ConnectionStrings:SchoolDb"];

                var yearCode = DateTime.Now.Year.ToString().Substring(2);
                // Returned unchanged if the query yields null or DBNull.
                var studentNumber = $"VHS-{yearCode}-0001";

                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    // Takes the highest numeric suffix among this year's numbers and adds one.
                    // CHARINDEX starts searching at position 5, just past the first four
                    // characters, so it finds the hyphen after the year code; SUBSTRING then takes
                    // everything after that hyphen. ISNULL turns a year with no rows into 0, so
                    // the first number ends in 0001. RIGHT('0000' + n, 4) left-pads to four
                    // digits. For example, with suffixes 0007 and 0012 present, MAX is 12, NextSeq
                    // is 13 and the result ends in -0013.
                    var sql = @"
                        DECLARE @YearCode VARCHAR(2) = @Year;
                        DECLARE @NextSeq INT;
                        
                        SELECT @NextSeq = ISNULL(MAX(CAST(SUBSTRING(StudentNumber, CHARINDEX('-', StudentNumber, 5) + 1, LEN(StudentNumber)) AS INT)), 0) + 1
                        FROM asst_StudentMaster
                        WHERE StudentNumber LIKE 'VHS-' + @YearCode + '-%';
                        
                        SELECT 'VHS-' + @YearCode + '-' + RIGHT('0000' + CAST(@NextSeq AS VARCHAR), 4) AS NextNumber";

                    using (var cmd = new SqlCommand(sql, connection))
                    {
                        // The two-digit year is bound as a parameter and copied into @YearCode,
                        // which both the LIKE pattern and the final string use.
                        cmd.Parameters.AddWithValue("@Year", yearCode);
                        // The first SELECT only assigns @NextSeq and returns no rows, so the
                        // scalar is NextNumber from the second SELECT.
                        var result = cmd.ExecuteScalar();
                        if (result != null && result != DBNull.Value)
                        {
                            studentNumber = result.ToString()!;
                        }
                    }
                }

                return studentNumber;
            });
        }

        /// <summary>
        /// Inserts a new row with Status 'ACTIVE' for new students; in edit mode updates the row with
        /// the same student number. Reads the view-model properties from the background thread, so they are
        /// captured as they stand when the task runs.
        /// </summary>
        private async Task SaveStudentToDatabaseAsync(string studentNumber)
        {
            // Opens its own connection, separate from the number lookup, so computing the number
            // and writing the row are two independent statements.
            await Task.Run(() =>
            {
                var connectionString = AppConfig.Config["ConnectionStrings:SchoolDb"];

                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    // Insert student
                    var query = IsEditMode ? @"
                        UPDATE asst_StudentMaster SET
                         FirstName = @FirstName, LastName = @LastName, OtherName = @OtherName, Gender = @Gender,
                         DefaultClass = @DefaultClass, DefaultStream = @DefaultStream, DefaultSection = @DefaultSection,
                         DefaultHouse = @DefaultHouse, LIN = @LIN, PaymentCode = @PaymentCode, Category = @Category,
                         Username = @Username, ModifiedDate = @ModifiedDate
                        WHERE StudentNumber = @StudentNumber" : @"
                        INSERT INTO asst_StudentMaster 
                        (StudentNumber, FirstName, LastName, OtherName, Gender, DefaultClass, DefaultStream, 
                         DefaultSection, DefaultHouse, LIN, PaymentCode, Category, Status, Username, EntryDate, ModifiedDate)
                        VALUES 
                        (@StudentNumber, @FirstName, @LastName, @OtherName, @Gender, @DefaultClass, @DefaultStream,
                         @DefaultSection, @DefaultHouse, @LIN, @PaymentCode, @Category, 'ACTIVE', @Username, @EntryDate, @ModifiedDate)";

                    // The UPDATE lists no StudentNumber, Status or EntryDate column, so an edit
                    // leaves those as stored.
                    using (var cmd = new SqlCommand(query, connection))
                    {
                        cmd.Parameters.AddWithValue("@StudentNumber", studentNumber);
                        cmd.Parameters.AddWithValue("@FirstName", FirstName ?? "");
                        cmd.Parameters.AddWithValue("@LastName", LastName ?? "");
                        // Optional columns receive DBNull when blank, so they are stored as NULL
                        // rather than as empty text.
                        cmd.Parameters.AddWithValue("@OtherName", string.IsNullOrWhiteSpace(OtherName) ? DBNull.Value : OtherName);
                        // Gender and class come from the picker selections rather than Gender and
                        // Class; ExecuteSave has already rejected blank values for both.
                        cmd.Parameters.AddWithValue("@Gender", SelectedGender ?? "");
                        cmd.Parameters.AddWithValue("@DefaultClass", SelectedClass ?? "");
                        cmd.Parameters.AddWithValue("@DefaultStream", string.IsNullOrWhiteSpace(SelectedStream) ? DBNull.Value : SelectedStream);
                        // A blank section is stored as DAY, and below, a blank category is stored
                        // as REGULAR.
                        cmd.Parameters.AddWithValue("@DefaultSection", string.IsNullOrWhiteSpace(Section) ? "DAY" : Section);
                        cmd.Parameters.AddWithValue("@DefaultHouse", string.IsNullOrWhiteSpace(DefaultHouse) ? DBNull.Value : DefaultHouse);
                        cmd.Parameters.AddWithValue("@LIN", string.IsNullOrWhiteSpace(LIN) ? DBNull.Value : LIN);
                        cmd.Parameters.AddWithValue("@PaymentCode", string.IsNullOrWhiteSpace(PaymentCode) ? DBNull.Value : PaymentCode);
                        cmd.Parameters.AddWithValue("@Category", string.IsNullOrWhiteSpace(Category) ? "REGULAR" : Category);
                        cmd.Parameters.AddWithValue("@Username", string.IsNullOrWhiteSpace(Username) ? DBNull.Value : Username);
                        // The current date with no time part. The UPDATE text does not reference
                        // it, so only inserts use it, while ModifiedDate carries the full current
                        // time in both cases.
                        cmd.Parameters.AddWithValue("@EntryDate", DateTime.Now.Date);
                        cmd.Parameters.AddWithValue("@ModifiedDate", DateTime.Now);

                        cmd.ExecuteNonQuery();
                    }
                }
            });
        }

        // Execute Cancel
        private void ExecuteCancel()
        {
            // Uses the same lookup as after a successful save: closes the first window hosting a
            // NewStudentForm without writing or resetting any field.
            var window = Application.Current.Windows
                .OfType<Window>()
                .FirstOrDefault(w => w.Content is Enrollment.NewStudentForm);
            window?.Close();
        }

        // Photo Edit
        private void ExecuteEditPhoto()
        {
            // Requires the same four details as saving, read from the picker selections.
            if (string.IsNullOrWhiteSpace(LastName) || string.IsNullOrWhiteSpace(FirstName) ||
                string.IsNullOrWhiteSpace(SelectedGender) || string.IsNullOrWhiteSpace(SelectedClass))
            {
                MessageBox.Show("Please fill in Last Name, First Name, Gender, and Class before editing photo.",
                    "Required Fields", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The editor receives the names, class and gender taken from the picker selections.
            var photoEditorViewModel = new PhotoEditorViewModel(LastName, FirstName, OtherName ?? "", SelectedClass, SelectedGender);
            var photoEditor = new Enrollment.PhotoEditor { DataContext = photoEditorViewModel };
            var window = new Window
            {
                Title = photoEditorViewModel.WindowTitle,
                Content = photoEditor,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            // ShowDialog blocks until the editor window closes, so SavedPhotoPath is read only
            // after the user has finished.
            window.ShowDialog();
            // A blank path leaves the current PhotoPath in place; the save queries do not include
            // PhotoPath.
            if (!string.IsNullOrWhiteSpace(photoEditorViewModel.SavedPhotoPath))
            {
                PhotoPath = photoEditorViewModel.SavedPhotoPath;
            }
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(string? propertyName)
        {
            // The null-conditional call skips raising the event when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
