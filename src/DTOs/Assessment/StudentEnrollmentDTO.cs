/*
 * Models one student's row in the optional-subjects grid as an object that reports its own
 * changes. Each editable setter stores the value and then raises PropertyChanged with the
 * property's name, even when the value is unchanged. The two comma-separated subject strings hold
 * the data; the list properties rebuild from them on every read and raise no notifications of
 * their own. OriginalSubjects and IsModified are only set from outside, so this class does not
 * update them when the subject strings change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ObvoTix.DTOs.Assessment
{
    /// <summary>
    /// One student row of the optional-subjects entry grid (api/OptionalSubjects/load-subjects).
    /// The subject lists are comma-separated strings; the *List properties split them.
    /// </summary>
    public class StudentEnrollmentDTO : INotifyPropertyChanged
    {
        /// <summary>
        /// The identity and name properties are plain auto-properties and raise no change
        /// notification.
        /// </summary>
        public int RowNum { get; set; }
        public int StudentTermId { get; set; }
        public string StudentNumber { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string? OtherName { get; set; }

        private string _compulsorySubjects = "";
        public string CompulsorySubjects
        {
            get => _compulsorySubjects;
            set { _compulsorySubjects = value; OnPropertyChanged(nameof(CompulsorySubjects)); }
        }

        private string _selectedOptionalSubjects = "";
        public string SelectedOptionalSubjects
        {
            get => _selectedOptionalSubjects;
            set { _selectedOptionalSubjects = value; OnPropertyChanged(nameof(SelectedOptionalSubjects)); }
        }

        /// <summary>
        /// Empty pieces are dropped and each piece is trimmed.
        /// </summary>
        public IEnumerable<string> SelectedOptionalSubjectsList => Split(SelectedOptionalSubjects);
        public IEnumerable<string> CompulsorySubjectsList => Split(CompulsorySubjects);

        private int _optionalCount;
        public int OptionalCount
        {
            get => _optionalCount;
            set { _optionalCount = value; OnPropertyChanged(nameof(OptionalCount)); }
        }

        /// <summary>
        /// The subjects before a staged import; null when nothing is staged.
        /// </summary>
        private string? _originalSubjects;
        public string? OriginalSubjects
        {
            get => _originalSubjects;
            set { _originalSubjects = value; OnPropertyChanged(nameof(OriginalSubjects)); }
        }

        private bool _isModified;
        public bool IsModified
        {
            get => _isModified;
            set { _isModified = value; OnPropertyChanged(nameof(IsModified)); }
        }

        /// <summary>
        /// Null becomes empty and blank pieces are dropped, so " Math, ,Bio " yields Math and Bio.
        /// ToList builds a new list on each read.
        /// </summary>
        private static IEnumerable<string> Split(string? csv)
            => (csv ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// The null-conditional call does nothing when no handler is attached.
        /// </summary>
        private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
