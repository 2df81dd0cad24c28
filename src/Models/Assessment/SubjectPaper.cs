/*
 * Holds a paper belonging to a subject, linked by SubjectCode, with its display order, active
 * flag, audit fields and a list of PaperComponent entries. Each component points back to its paper
 * through PaperId and may carry a MaxScore. Setters with backing fields raise PropertyChanged with
 * their own name, so bound views refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ObvoTix.Models.Assessment
{
    /// <summary>
    /// SubjectPaper model - Subject paper configuration
    /// </summary>
    public class SubjectPaper : INotifyPropertyChanged
    {
        /// <summary>
        /// PaperId is a plain property, so assigning it raises no notification;
        /// PaperComponent.PaperId refers to this value.
        /// </summary>
        public int PaperId { get; set; }
        
        private string _subjectCode = "";
        public string SubjectCode 
        { 
            get => _subjectCode; 
            set { _subjectCode = value; OnPropertyChanged(nameof(SubjectCode)); }
        }
        
        private string _paperName = "";
        public string PaperName 
        { 
            get => _paperName; 
            set { _paperName = value; OnPropertyChanged(nameof(PaperName)); }
        }
        
        private int _paperOrder;
        public int PaperOrder 
        { 
            get => _paperOrder; 
            set { _paperOrder = value; OnPropertyChanged(nameof(PaperOrder)); }
        }
        
        private bool _isActive = true;
        public bool IsActive 
        { 
            get => _isActive; 
            set { _isActive = value; OnPropertyChanged(nameof(IsActive)); }
        }
        
        /// <summary>
        /// CreatedDate and ModifiedDate raise no change notification. ModifiedDate stays null until
        /// a value is assigned.
        /// </summary>
        public DateTime CreatedDate { get; set; }
        public DateTime? ModifiedDate { get; set; }
        
        private string _username = "";
        public string Username 
        { 
            get => _username; 
            set { _username = value; OnPropertyChanged(nameof(Username)); }
        }

        // Paper components
        private List<PaperComponent> _paperComponents = new();
        /// <summary>
        /// Starts as an empty list. Only replacing the whole list raises PropertyChanged; adding or
        /// removing items in a List does not notify bound views.
        /// </summary>
        public List<PaperComponent> PaperComponents 
        { 
            get => _paperComponents; 
            set { _paperComponents = value; OnPropertyChanged(nameof(PaperComponents)); }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>
    /// PaperComponent model - Paper components configuration
    /// </summary>
    public class PaperComponent : INotifyPropertyChanged
    {
        public int ComponentId { get; set; }
        
        /// <summary>
        /// The paper this component belongs to. Unlike the paper's own PaperId, this one raises
        /// PropertyChanged when set.
        /// </summary>
        private int _paperId;
        public int PaperId 
        { 
            get => _paperId; 
            set { _paperId = value; OnPropertyChanged(nameof(PaperId)); }
        }
        
        private string _componentCode = "";
        public string ComponentCode 
        { 
            get => _componentCode; 
            set { _componentCode = value; OnPropertyChanged(nameof(ComponentCode)); }
        }

        /// <summary>
        /// Null means no maximum score has been given, which is distinct from a maximum of zero.
        /// </summary>
        private decimal? _maxScore;
        public decimal? MaxScore 
        { 
            get => _maxScore; 
            set { _maxScore = value; OnPropertyChanged(nameof(MaxScore)); }
        }
        
        private bool _isActive = true;
        public bool IsActive 
        { 
            get => _isActive; 
            set { _isActive = value; OnPropertyChanged(nameof(IsActive)); }
        }
        
        /// <summary>
        /// Like the paper's audit fields, these dates are plain properties without change
        /// notification.
        /// </summary>
        public DateTime CreatedDate { get; set; }
        public DateTime? ModifiedDate { get; set; }
        
        private string _username = "";
        public string Username 
        { 
            get => _username; 
            set { _username = value; OnPropertyChanged(nameof(Username)); }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
