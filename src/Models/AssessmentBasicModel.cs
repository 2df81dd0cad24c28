/*
 * Holds one student's term record for data binding and tracks whether the user has edited it. Most
 * string properties send their setters through SetDirty. SetDirty ignores a value equal to the
 * current one; otherwise it stores the value, sets IsDirty and raises PropertyChanged for that
 * property. StudentNumber, EntryDate and ModifiedDate notify bindings without marking the record
 * dirty, while StudentTermId and AcademicYear raise no notification at all. Nothing in the class
 * sets IsDirty back to false, so clearing it is left to whoever assigns the property.
 */
using ObvoTix.Services;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ObvoTix.Models
{
    public class AssessmentBasicModel : INotifyPropertyChanged
    {
        private int? _id;

        private int _studentTermId;
        /// <summary>
        /// Assigning this raises no PropertyChanged and leaves IsDirty unchanged, so bound views
        /// will not see a new value.
        /// </summary>
        public int StudentTermId { get => _studentTermId; set => _studentTermId = value; }

        private string _studentNumber = string.Empty;
        /// <summary>
        /// Notifies bindings but does not touch IsDirty, so changing only the student number does
        /// not flag the record as edited.
        /// </summary>
        public string StudentNumber { get => _studentNumber; set { _studentNumber = value; OnPropertyChanged(); } }

        private DateTime? _entryDate;
        public DateTime? EntryDate { get => _entryDate; set { _entryDate = value; OnPropertyChanged(); } }

        private DateTime? _modifiedDate;
        public DateTime? ModifiedDate { get => _modifiedDate; set { _modifiedDate = value; OnPropertyChanged(); } }

        private string _year = string.Empty;
        public string Year { get => _year; set => SetDirty(ref _year, value); }

        private string _term = string.Empty;
        public string Term { get => _term; set => SetDirty(ref _term, value); }

        private string _class = string.Empty;
        public string Class { get => _class; set => SetDirty(ref _class, value); }

        private string _stream = string.Empty;
        public string Stream { get => _stream; set => SetDirty(ref _stream, value); }

        private string _firstName = string.Empty;
        public string FirstName { get => _firstName; set => SetDirty(ref _firstName, value); }

        private string _lastName = string.Empty;
        public string LastName { get => _lastName; set => SetDirty(ref _lastName, value); }

        private string _otherName = string.Empty;
        public string OtherName { get => _otherName; set => SetDirty(ref _otherName, value); }

        /// <summary>
        /// Unlike Year, this property neither notifies nor marks the record dirty.
        /// </summary>
        public string AcademicYear { get; set; } = "";

        private string _house = string.Empty;
        public string House { get => _house; set => SetDirty(ref _house, value); }

        private string _paymentCode = string.Empty;

        private string _gender = string.Empty;
        public string Gender { get => _gender; set => SetDirty(ref _gender, value); }

        private string _lin = string.Empty;
        public string LIN { get => _lin; set => SetDirty(ref _lin, value); }

        private string _section = string.Empty;
        private string _defaultSection = string.Empty;

        public string DefaultSection
        {
            get => _defaultSection;
            set => SetDirty(ref _defaultSection, value);
        }

        public string Section
        {
            get => _section;
            set => SetDirty(ref _section, value);
        }

        private string _defaultHouse = string.Empty;
        public string DefaultHouse { get => _defaultHouse; set => SetDirty(ref _defaultHouse, value); }

        private string _category = string.Empty;
        private string _defaultCategory = string.Empty;

        public string Category
        {
            get => _category;
            set => SetDirty(ref _category, value);
        }

        public string PaymentCode
        {
            get => _paymentCode;
            set => SetDirty(ref _paymentCode, value);
        }

        private string _username = string.Empty;
        public string Username { get => _username; set => SetDirty(ref _username, value); }

        private string _status = string.Empty;
        public string Status { get => _status; set => SetDirty(ref _status, value); }

        private bool _isDirty;
        /// <summary>
        /// The change notice fires only when the flag actually flips, so later SetDirty calls on an
        /// already dirty record do not notify IsDirty again.
        /// </summary>
        public bool IsDirty
        {
            get => _isDirty;
            set { if (_isDirty != value) { _isDirty = value; OnPropertyChanged(); } }
        }

        /// <summary>
        /// Uses the static object.Equals, so strings with the same text count as equal. Setting
        /// Term from "TERM ONE" to "TERM ONE" does nothing, while "TERM TWO" stores the value, sets
        /// IsDirty and then notifies Term. IsDirty's notice is raised before the property's own,
        /// and CallerMemberName supplies the calling property's name.
        /// </summary>
        private void SetDirty<T>(ref T field, T value, [CallerMemberName] string? name = null)
        {
            if (Equals(field, value)) return;
            field = value;
            IsDirty = true;
            OnPropertyChanged(name);
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
