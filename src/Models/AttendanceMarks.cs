/*
 * Holds a student's attendance totals for one subject, term and year as a bindable, editable row.
 * The four day counts, Grade and Remarks set IsDirty on every assignment. The identity fields and
 * AttendancePercentage only notify. IsDirty raises its change only when it flips, and nothing here
 * sets it back.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ObvoTix.Models
{    /// <summary>
     /// Attendance marks for students.
     /// </summary>
    public class AttendanceMarks : INotifyPropertyChanged
    {
        private int _id;
        public int Id
        {
            get => _id;
            set { _id = value; OnPropertyChanged(); }
        }

        private int _studentId;
        public int StudentId
        {
            get => _studentId;
            set { _studentId = value; OnPropertyChanged(); }
        }

        private string _studentNumber = string.Empty;
        public string StudentNumber
        {
            get => _studentNumber;
            set { _studentNumber = value; OnPropertyChanged(); }
        }

        private string _studentName = string.Empty;
        public string StudentName
        {
            get => _studentName;
            set { _studentName = value; OnPropertyChanged(); }
        }

        private int _classId;
        public int ClassId
        {
            get => _classId;
            set { _classId = value; OnPropertyChanged(); }
        }

        private string _className = string.Empty;
        public string ClassName
        {
            get => _className;
            set { _className = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Declared ahead of SubjectId but backs SubjectName below.
        /// </summary>
        private string _subjectName = string.Empty;

        private int _subjectId;
        public int SubjectId
        {
            get => _subjectId;
            set { _subjectId = value; OnPropertyChanged(); }
        }

        public string SubjectName
        {
            get => _subjectName;
            set { _subjectName = value; OnPropertyChanged(); }
        }

        private string _term = string.Empty;
        /// <summary>
        /// Term and Year are strings, so no range or format check applies to them.
        /// </summary>
        public string Term
        {
            get => _term;
            set { _term = value; OnPropertyChanged(); }
        }

        private string _year = string.Empty;
        public string Year
        {
            get => _year;
            set { _year = value; OnPropertyChanged(); }
        }

        private int _attendanceDays;
        /// <summary>
        /// No relation between the day counts is enforced. PresentDays, AbsentDays and LateDays are
        /// not checked against AttendanceDays or against each other.
        /// </summary>
        public int AttendanceDays
        {
            get => _attendanceDays;
            set { _attendanceDays = value; IsDirty = true; OnPropertyChanged(); }
        }

        private int _presentDays;
        public int PresentDays
        {
            get => _presentDays;
            set { _presentDays = value; IsDirty = true; OnPropertyChanged(); }
        }

        private int _absentDays;
        public int AbsentDays
        {
            get => _absentDays;
            set { _absentDays = value; IsDirty = true; OnPropertyChanged(); }
        }

        private int _lateDays;
        public int LateDays
        {
            get => _lateDays;
            set { _lateDays = value; IsDirty = true; OnPropertyChanged(); }
        }

        private double _attendancePercentage;
        /// <summary>
        /// Nothing in this class derives the percentage from the day counts, so it changes only
        /// when assigned. Editing a count leaves it as it was.
        /// </summary>
        public double AttendancePercentage
        {
            get => _attendancePercentage;
            set { _attendancePercentage = value; OnPropertyChanged(); } // This is calculated, not user input
        }

        private string _grade = string.Empty;
        /// <summary>
        /// Grade is a free-text string; no banding from the percentage happens in this class.
        /// </summary>
        public string Grade
        {
            get => _grade;
            set { _grade = value; IsDirty = true; OnPropertyChanged(); }
        }

        private string _remarks = string.Empty;
        public string Remarks
        {
            get => _remarks;
            set { _remarks = value; IsDirty = true; OnPropertyChanged(); }
        }

        private bool _isDirty;
        /// <summary>
        /// The guard means a run of edits raises one IsDirty notification rather than one per
        /// field.
        /// </summary>
        public bool IsDirty
        {
            get => _isDirty;
            set
            {
                if (_isDirty != value)
                {
                    _isDirty = value;
                    OnPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName lets each setter raise its own name without passing it.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
