/*
 * Wraps one student load record for display in a selectable list. Its fields pass through as
 * read-only properties, and only the selection flag raises change notification. Text fields go
 * through Pick, so a blank or whitespace value comes back as an empty string rather than null.
 * Callers can then search and compare them without null checks.
 */
using System;
using System.Linq;
using ObvoTix.DTOs;

namespace ObvoTix.Pages.Basic
{
    public class MissingStudentItem : System.ComponentModel.INotifyPropertyChanged
    {
        private bool _isSelected;

        public StudentLoadClientDto Student { get; set; }

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes, so assigning the same value
        /// twice notifies once.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        public MissingStudentItem(StudentLoadClientDto student)
        {
            Student = student;
        }

        /// <summary>
        /// Returns the first argument with non-whitespace content, or an empty string. With one
        /// argument, null and "  " both become "", while " A " is returned untouched, spaces
        /// included.
        /// </summary>
        private static string Pick(params string[] values) => values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v)) ?? "";

        /// <summary>
        /// Id and date properties pass straight through and can be null; every string property
        /// below is never null.
        /// </summary>
        public int? StudentId => Student.StudentId;
        public int? StudentTermId => Student.StudentTermId;
        public string StudentNumber => Pick(Student.StudentNumber);
        public string FirstName => Pick(Student.FirstName);
        public string LastName => Pick(Student.LastName);
        public string OtherName => Pick(Student.OtherName);
        public string Gender => Pick(Student.Gender);
        public string Class => Pick(Student.Class);
        public string Stream => Pick(Student.Stream);
        public string Section => Pick(Student.Section);
        public string DefaultHouse => Pick(Student.DefaultHouse);
        public string Category => Pick(Student.Category);
        public string LIN => Pick(Student.LIN);
        public string PaymentCode => Pick(Student.PaymentCode);
        public string Status => Pick(Student.Status);
        public DateTime? EntryDate => Student.EntryDate;
        public DateTime? ModifiedDate => Student.ModifiedDate;

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }
}
