/*
 * Student master row for editing grids that carries a dirty flag plus new-record and ready-to-save
 * flags. Its text properties all go through SetDirty, which here assigns without comparing, so any
 * assignment, even of the current value, marks the row dirty and raises the property name.
 * IsNewRecord and IsReadyToSave notify on every set and never touch IsDirty, and ImportStatus
 * notifies only on change. StudentId, RowNum, EntryDate and AcademicYear are plain
 * auto-properties. Filling a row through the text setters leaves it dirty, so the flag has to be
 * cleared afterwards where a clean state is needed.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ObvoTix.Models.Enrollment
{
    public class StudentMasterClientModel : INotifyPropertyChanged
    {
        private string _importStatus = "";
        /// <summary>
        /// Status text for display; changing it raises the name but never marks the row dirty.
        /// </summary>
        public string ImportStatus
        {
            get => _importStatus;
            set { if (_importStatus != value) { _importStatus = value; OnPropertyChanged(nameof(ImportStatus)); } }
        }

        private int _studentId;
        private int _rowNum;
        /// <summary>
        /// Auto-implemented, so these raise no change and leave IsDirty untouched.
        /// </summary>
        public int StudentId { get; set; }
        public int RowNum { get; set; }

        private string _studentNumber = string.Empty;
        public string StudentNumber
        {
            get => _studentNumber;
            set => SetDirty(ref _studentNumber, value);
        }

        private DateTime? _entryDate;
        public DateTime? EntryDate { get; set; }
        public string AcademicYear { get; set; } = "";

        private string _year = string.Empty;
        public string Year
        {
            get => _year;
            set => SetDirty(ref _year, value);
        }

        private string _term = string.Empty;
        public string Term
        {
            get => _term;
            set => SetDirty(ref _term, value);
        }

        private string _class = string.Empty;
        public string Class
        {
            get => _class;
            set => SetDirty(ref _class, value);
        }

        private string _stream = string.Empty;
        public string Stream
        {
            get => _stream;
            set => SetDirty(ref _stream, value);
        }

        private string _firstName = string.Empty;
        public string FirstName
        {
            get => _firstName;
            set => SetDirty(ref _firstName, value);
        }

        private string _lastName = string.Empty;
        public string LastName
        {
            get => _lastName;
            set => SetDirty(ref _lastName, value);
        }

        private string _otherName = string.Empty;
        public string OtherName
        {
            get => _otherName;
            set => SetDirty(ref _otherName, value);
        }

        private string _defaultHouse = string.Empty;
        public string DefaultHouse
        {
            get => _defaultHouse;
            set => SetDirty(ref _defaultHouse, value);
        }

        private string _paymentCode = string.Empty;
        public string PaymentCode
        {
            get => _paymentCode;
            set => SetDirty(ref _paymentCode, value);
        }

        private string _gender = string.Empty;
        public string Gender
        {
            get => _gender;
            set => SetDirty(ref _gender, value);
        }

        private string _lin = string.Empty;
        public string LIN
        {
            get => _lin;
            set => SetDirty(ref _lin, value);
        }

        private string _defaultSection = string.Empty;
        public string DefaultSection
        {
            get => _defaultSection;
            set => SetDirty(ref _defaultSection, value);
        }

        private string _defaultClass = string.Empty;
        public string DefaultClass
        {
            get => _defaultClass;
            set => SetDirty(ref _defaultClass, value);
        }

        private string _defaultStream = string.Empty;
        public string DefaultStream
        {
            get => _defaultStream;
            set => SetDirty(ref _defaultStream, value);
        }

        private string _username = string.Empty;
        public string Username
        {
            get => _username;
            set => SetDirty(ref _username, value);
        }

        private string _status = string.Empty;
        public string Status
        {
            get => _status;
            set => SetDirty(ref _status, value);
        }
        private string _section = string.Empty;
        public string Section
        {
            get => _section;
            set => SetDirty(ref _section, value);
        }


        private bool _isNewRecord;
        /// <summary>
        /// Raises on every assignment, even of the same value, and does not affect IsDirty.
        /// </summary>
        public bool IsNewRecord
        {
            get => _isNewRecord;
            set { _isNewRecord = value; OnPropertyChanged(nameof(IsNewRecord)); }
        }

        private bool _isReadyToSave;
        /// <summary>
        /// Same pattern as IsNewRecord: it notifies on each set and is independent of IsDirty.
        /// Nothing in this class sets it.
        /// </summary>
        public bool IsReadyToSave
        {
            get => _isReadyToSave;
            set { _isReadyToSave = value; OnPropertyChanged(nameof(IsReadyToSave)); }
        }

        private string _defaultCategory = string.Empty;
        /// <summary>
        /// Goes through SetDirty like the other text fields, so every assignment marks the row
        /// dirty.
        /// </summary>
        public string Category
        {
            get => _defaultCategory;
            set => SetDirty(ref _defaultCategory, value);
        }


        private bool _isDirty;

        /// <summary>
        /// Fires its own change only when the flag flips, so after the first edit further edits
        /// raise only the property names.
        /// </summary>
        public bool IsDirty
        {
            get => _isDirty;
            set
            {
                if (_isDirty != value)
                {
                    _isDirty = value;
                    OnPropertyChanged(nameof(IsDirty));
                }
            }
        }

        /// <summary>
        /// There is no equality check, so assigning "A" over "A" still sets IsDirty and raises the
        /// property name. For example, a grid that writes back an unchanged cell flags the row for
        /// saving.
        /// </summary>
        private void SetDirty<T>(ref T field, T value, [CallerMemberName] string? name = null)
        {
            field = value;
            IsDirty = true;
            // Raised after IsDirty is set, so handlers see the row as already dirty.
            OnPropertyChanged(name);
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
