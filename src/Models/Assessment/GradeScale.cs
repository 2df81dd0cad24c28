/*
 * Pairs a mark range, MinMark and MaxMark, with a Grade letter and Remark, plus an IsActive flag
 * that starts true. Every property except GradeId raises PropertyChanged with its own name on each
 * set, even when the value is unchanged, so bound views refresh.
 */
using System.ComponentModel;

namespace ObvoTix.Models.Assessment
{
    /// <summary>
    /// GradeScale model - Grading scale configuration
    /// </summary>
    public class GradeScale : INotifyPropertyChanged
    {
        /// <summary>
        /// GradeId is a plain property, so setting it notifies no listener.
        /// </summary>
        public int GradeId { get; set; }
        
        private decimal _minMark;
        public decimal MinMark 
        { 
            get => _minMark; 
            set { _minMark = value; OnPropertyChanged(nameof(MinMark)); }
        }
        
        private decimal _maxMark;
        public decimal MaxMark 
        { 
            get => _maxMark; 
            set { _maxMark = value; OnPropertyChanged(nameof(MaxMark)); }
        }
        
        private string _grade = "";
        public string Grade 
        { 
            get => _grade; 
            set { _grade = value; OnPropertyChanged(nameof(Grade)); }
        }
        
        private string _remark = "";
        public string Remark 
        { 
            get => _remark; 
            set { _remark = value; OnPropertyChanged(nameof(Remark)); }
        }

        private bool _isActive = true;
        public bool IsActive 
        { 
            get => _isActive; 
            set { _isActive = value; OnPropertyChanged(nameof(IsActive)); }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name. The null-conditional call makes this a no-op
        /// when nothing is subscribed.
        /// </summary>
        private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
