/*
 * Holds one student's attendance entry for a day, bound row by row in a marking view. Only Status
 * and Reason count as edits: their setters set IsDirty every time, even for an unchanged value.
 * Every other property just notifies. IsDirty itself notifies only when it flips, and no member
 * here clears it.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ObvoTix.Models
{
    /// <summary>
    /// Minimal attendance model.
    /// </summary>
    public class AttendanceBasicModel : INotifyPropertyChanged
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
        /// <summary>
        /// StudentName is stored separately from FirstName and LastName; the class does not build
        /// one from the others.
        /// </summary>
        public string StudentName
        {
            get => _studentName;
            set { _studentName = value; OnPropertyChanged(); }
        }

        private string _firstName = string.Empty;
        public string FirstName
        {
            get => _firstName;
            set { _firstName = value; OnPropertyChanged(); }
        }

        private string _lastName = string.Empty;
        public string LastName
        {
            get => _lastName;
            set { _lastName = value; OnPropertyChanged(); }
        }

        private string _className = string.Empty;
        public string ClassName
        {
            get => _className;
            set { _className = value; OnPropertyChanged(); }
        }

        private DateTime _attendanceDate;
        /// <summary>
        /// AttendanceDate and Date are separate fields with no link between them. Setting one
        /// leaves the other at its old value, or at DateTime's default if it was never set.
        /// </summary>
        public DateTime AttendanceDate
        {
            get => _attendanceDate;
            set { _attendanceDate = value; OnPropertyChanged(); }
        }

        private string _remarks = string.Empty;
        public string Remarks
        {
            get => _remarks;
            set { _remarks = value; OnPropertyChanged(); }
        }

        private bool _isSelected;
        /// <summary>
        /// Selection is view state; toggling it notifies but does not mark the row dirty.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set { _isSelected = value; OnPropertyChanged(); }
        }

        private int _classId;
        public int ClassId
        {
            get => _classId;
            set { _classId = value; OnPropertyChanged(); }
        }

        private int _streamId;
        public int StreamId
        {
            get => _streamId;
            set { _streamId = value; OnPropertyChanged(); }
        }

        private string _streamName = string.Empty;

        /// <summary>
        /// Named Stream but backed by _streamName. StreamId is kept separately and is not checked
        /// against it.
        /// </summary>
        public string Stream
        {
            get => _streamName;
            set { _streamName = value; OnPropertyChanged(); }
        }

        private DateTime _date;
        public DateTime Date
        {
            get => _date;
            set { _date = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The status enum lives in the ObvoTix.Models.Attendance namespace.
        /// </summary>
        private Attendance.AttendanceStatus _status;
        public Attendance.AttendanceStatus Status
        {
            get => _status;
            set
            {
                // IsDirty is set before this notification, so a handler reacting to Status already
                // sees the row as dirty.
                _status = value;
                IsDirty = true;
                OnPropertyChanged();
            }
        }

        private string _reason = string.Empty;
        public string Reason
        {
            get => _reason;
            set
            {
                _reason = value;
                IsDirty = true;
                OnPropertyChanged();
            }
        }

        private string _markedBy = string.Empty;
        /// <summary>
        /// MarkedBy and MarkedTime are not filled in when Status changes; callers assign them.
        /// </summary>
        public string MarkedBy
        {
            get => _markedBy;
            set { _markedBy = value; OnPropertyChanged(); }
        }

        private DateTime _markedTime;
        public DateTime MarkedTime
        {
            get => _markedTime;
            set { _markedTime = value; OnPropertyChanged(); }
        }

        private bool _isDirty;
        /// <summary>
        /// Guarded so a run of edits raises one IsDirty change, not one per edit.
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
        /// CallerMemberName supplies the property name when a setter passes nothing.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
