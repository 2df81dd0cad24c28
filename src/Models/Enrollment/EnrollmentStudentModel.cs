/*
 * Enrollment row that records whether it has been edited since the flag was last cleared. Its text
 * properties go through SetDirty, which ignores unchanged values, then assigns, sets IsDirty and
 * raises the property's name. ImportStatus notifies without marking the row dirty. The id, entry
 * date and AcademicYear properties are plain auto-properties that neither notify nor mark the row.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ObvoTix.Models.Enrollment
{
    public class EnrollmentStudentModel : INotifyPropertyChanged
    {
        private int _studentId;
        private string _importStatus = "";
        /// <summary>
        /// A change raises a notification but leaves IsDirty untouched, so setting a status message
        /// does not count as an edit.
        /// </summary>
        public string ImportStatus
        {
            get => _importStatus;
            set { if (_importStatus != value) { _importStatus = value; OnPropertyChanged(nameof(ImportStatus)); } }
        }

        /// <summary>
        /// Auto-implemented, so changing these ids raises no change and leaves IsDirty as it is.
        /// </summary>
        public int StudentId { get; set; }
        public int StudentTermId { get; set; }
        private string _studentNumber = string.Empty;
        public string StudentNumber
        {
            get => _studentNumber;
            // Setting StudentNumber to its current value does nothing; any other value marks the
            // row dirty and raises StudentNumber.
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

        private string _house = string.Empty;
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



        // DirtyFlag  --> to update only the changed student
        // ---------
        private bool _isDirty;

        /// <summary>
        /// Within this class only SetDirty sets it to true, and clearing it is left to outside
        /// code. The event fires only when the flag flips, so a second edit raises just the
        /// property name.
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
        /// Equals compares string contents, so retyping the same text leaves the flag as it was.
        /// IsDirty is set before the property event fires, so handlers already see the row as
        /// dirty.
        /// </summary>
        private void SetDirty<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (Equals(field, value)) return;
            field = value;
            IsDirty = true;
            OnPropertyChanged(name);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
