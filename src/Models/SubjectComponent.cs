/*
 * Describes one mark component of a subject, with its paper, maximum score and display order, for
 * binding. Every setter except ComponentId's raises its change on each assignment, even with the
 * same value. ComponentId is a plain auto-property and never notifies.
 */
using System.ComponentModel;

namespace ObvoTix.Models
{
    public class SubjectComponent : INotifyPropertyChanged
    {
        public int ComponentId { get; set; }   // e.g., 101, 102...

        private string _componentCode = "";    // e.g., "P1", "P2", "A", "C"
        public string ComponentCode
        {
            get => _componentCode;
            set { _componentCode = value; OnPropertyChanged(nameof(ComponentCode)); }
        }

        private string _componentName = "";    // e.g., "Paper 1", "Paper 2", "Aggregate"
        public string ComponentName
        {
            get => _componentName;
            set { _componentName = value; OnPropertyChanged(nameof(ComponentName)); }
        }

        private int _paperId;                  // e.g., 1, 2, 3, 4, 10
        public int PaperId
        {
            get => _paperId;
            set { _paperId = value; OnPropertyChanged(nameof(PaperId)); }
        }

        private string _paperName = "";        // e.g., "Paper 1"
        public string PaperName
        {
            get => _paperName;
            set { _paperName = value; OnPropertyChanged(nameof(PaperName)); }
        }

        /// <summary>
        /// Defaults to 100 when not set; nothing here checks that it is positive or applies it to
        /// any mark.
        /// </summary>
        private decimal _maxScore = 100m;      // e.g., 100.00
        public decimal MaxScore
        {
            get => _maxScore;
            set { _maxScore = value; OnPropertyChanged(nameof(MaxScore)); }
        }

        private int _componentOrder;           // e.g., 1, 2, 3...
        /// <summary>
        /// Only stored; this class does not sort anything by it.
        /// </summary>
        public int ComponentOrder
        {
            get => _componentOrder;
            set { _componentOrder = value; OnPropertyChanged(nameof(ComponentOrder)); }
        }

        private bool _isActive = true;
        /// <summary>
        /// New components start active; turning one off only notifies and removes nothing.
        /// </summary>
        public bool IsActive
        {
            get => _isActive;
            set { _isActive = value; OnPropertyChanged(nameof(IsActive)); }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnPropertyChanged(string name)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

}
