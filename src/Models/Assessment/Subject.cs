/*
 * Holds one subject: its code, name, compulsory flag and school level. Each of these raises
 * PropertyChanged with its own name whenever it is set, so bound controls update. The string
 * fields start empty rather than null.
 */
using System.ComponentModel;

namespace ObvoTix.Models.Assessment
{
    /// <summary>
    /// Subject model - School subjects
    /// </summary>
    public class Subject : INotifyPropertyChanged
    {
        /// <summary>
        /// SubjectId raises no change notification when set.
        /// </summary>
        public int SubjectId { get; set; }
        
        private string _subjectCode = "";
        public string SubjectCode 
        { 
            get => _subjectCode; 
            set { _subjectCode = value; OnPropertyChanged(nameof(SubjectCode)); }
        }
        
        private string _subjectName = "";
        public string SubjectName 
        { 
            get => _subjectName; 
            set { _subjectName = value; OnPropertyChanged(nameof(SubjectName)); }
        }
        
        private bool _isCompulsory;
        public bool IsCompulsory 
        { 
            get => _isCompulsory; 
            set { _isCompulsory = value; OnPropertyChanged(nameof(IsCompulsory)); }
        }
        
        private string _schoolLevel = "";
        public string SchoolLevel 
        { 
            get => _schoolLevel; 
            set { _schoolLevel = value; OnPropertyChanged(nameof(SchoolLevel)); }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// With no subscribers, the null-conditional call does nothing.
        /// </summary>
        private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
