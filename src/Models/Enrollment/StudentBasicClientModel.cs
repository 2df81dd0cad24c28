/*
 * Basic student row for import and editing grids that tracks whether it has been changed. Most
 * text properties go through SetDirty, which skips equal values, assigns, raises the property name
 * and, unless IsLoadingRow is set, marks the row dirty. Filling the row from stored data therefore
 * needs IsLoadingRow set to true first and back to false afterwards; otherwise every loaded field
 * flags the row as edited. StudentTermId, RowNum, EntryDate and ModifiedDate neither notify nor
 * mark the row dirty, and ImportStatus notifies without marking it.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ObvoTix.Models.Enrollment
{
    public class StudentBasicClientModel : INotifyPropertyChanged
    {
        private string _importStatus = "";
        private int _studentTermId;
        private int _rowNum;


        /// <summary>
        /// Plain backing property with no notification, so assigning an id after binding updates
        /// neither the view nor IsDirty.
        /// </summary>
        public int StudentTermId
        {
            get => _studentTermId;
            set => _studentTermId = value;
        }



        /// <summary>
        /// Raises only when the text changes and never touches IsDirty.
        /// </summary>
        public string ImportStatus
        {
            get => _importStatus;
            set { if (_importStatus != value) { _importStatus = value; OnPropertyChanged(nameof(ImportStatus)); } }
        }
        public int RowNum
        {
            get => _rowNum;
            set => _rowNum = value;
        }

        private string _studentNumber = string.Empty;
        public string StudentNumber
        {
            get => _studentNumber;
            set => SetDirty(ref _studentNumber, value);
        }

        private DateTime? _entryDate;
        public DateTime? EntryDate
        {
            get => _entryDate;
            set => _entryDate = value;
        }

        private string _year = string.Empty;
        public string AcademicYear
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
        private string _category = string.Empty;
        public string Category
        {
            get => _category;
            set => SetDirty(ref _category, value);
        }
        public DateTime? ModifiedDate { get; set; }

        /// <summary>
        /// Checked inside SetDirty on every assignment. While it is true, property changes still
        /// raise PropertyChanged but IsDirty keeps its previous value, including a true set
        /// earlier.
        /// </summary>
        public bool IsLoadingRow { get; set; }

        // IsDirty Logic
        // ---------
        private bool _isDirty;
        /// <summary>
        /// The event fires only on a real flip; setting the flag back to false is left to callers.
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
        /// Example: with IsLoadingRow true, setting FirstName from "" to "B" stores "B" and raises
        /// FirstName while IsDirty stays false. With IsLoadingRow false, the same step also sets
        /// IsDirty to true.
        /// </summary>
        private void SetDirty<T>(ref T field, T value, [CallerMemberName] string? name = null)
        {
            if (Equals(field, value))
                return;

            field = value;

            // Ignore changes while loading database rows
            if (!IsLoadingRow)
                IsDirty = true;

            // Raised in both modes, so bound views show loaded values even though the row is not
            // marked dirty.
            OnPropertyChanged(name);
        }
        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
