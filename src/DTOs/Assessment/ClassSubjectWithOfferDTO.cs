using System.ComponentModel;

namespace ObvoTix.DTOs.Assessment
{
    /// <summary>
    /// One subject row of the class-subject setup grid: every subject, with whether the class
    /// offers it and on what terms.
    /// </summary>
    public class ClassSubjectWithOfferDTO : INotifyPropertyChanged
    {
        public string AcademicYear { get; set; } = "";
        public string Term { get; set; } = "";
        public string Class { get; set; } = "";
        public string SubjectCode { get; set; } = "";
        public string SubjectName { get; set; } = "";

        private bool _isOffered;
        public bool IsOffered
        {
            get => _isOffered;
            set { _isOffered = value; OnPropertyChanged(nameof(IsOffered)); }
        }

        private bool _isCompulsory;
        public bool IsCompulsory
        {
            get => _isCompulsory;
            set { _isCompulsory = value; OnPropertyChanged(nameof(IsCompulsory)); }
        }

        /// <summary>
        /// Null means no cap.
        /// </summary>
        private int? _maxStudents;
        public int? MaxStudents
        {
            get => _maxStudents;
            set { _maxStudents = value; OnPropertyChanged(nameof(MaxStudents)); }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
