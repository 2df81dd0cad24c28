/*
 * Defines two row types for an editable marks grid whose columns are keyed by component id.
 * GridRowModel keeps subject lists as comma-separated strings with parsed array views. It stores
 * marks in a dictionary, written either through the indexer or through SetMark; SetMark also
 * records which component changed. StudentMarksGridRow is a simpler row whose SetMark always
 * writes and marks the row dirty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ObvoTix.Models
{

    public class GridRowModel : INotifyPropertyChanged
    {
        // --- Identity / metadata used by bindings ---
        public int RowNum { get; set; }
        public int StudentTermId { get; set; }
        public string StudentNumber { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";

        public string Stream { get; set; } = "";

        // --- Subject codes (string-based; avoids int conversions in XAML) ---
        // Source property for "CompulsorySubjects" (CSV)
        private string _compulsorySubjects = "";
        /// <summary>
        /// Setting the CSV also raises a change for CompulsorySubjectsArray, because that array is
        /// computed from it on every read.
        /// </summary>
        public string CompulsorySubjects
        {
            get => _compulsorySubjects;
            set
            {
                _compulsorySubjects = value;
                OnPropertyChanged(nameof(CompulsorySubjects));
                OnPropertyChanged(nameof(CompulsorySubjectsArray));
            }
        }

        // Optional subjects chosen by the student (CSV)
        private string _selectedOptionalSubjects = "";
        public string SelectedOptionalSubjects
        {
            get => _selectedOptionalSubjects;
            set
            {
                _selectedOptionalSubjects = value;
                OnPropertyChanged(nameof(SelectedOptionalSubjects));
                OnPropertyChanged(nameof(SelectedOptionalSubjectsArray));
            }
        }

        // Parsed arrays for XAML predicates
        public string[] CompulsorySubjectsArray
        {
            get
            {
                // Empty entries are dropped before trimming, so "P1, ,P2" yields "P1", "", "P2": a
                // space-only token survives as an empty string. A new array is built on each read.
                if (string.IsNullOrEmpty(CompulsorySubjects)) return Array.Empty<string>();
                // Split on ',' and normalize to trimmed tokens
                return CompulsorySubjects
                    .Split(',', StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => s.Trim())
                    .ToArray();
            }
        }

        public string[] SelectedOptionalSubjectsArray
        {
            get
            {
                if (string.IsNullOrEmpty(SelectedOptionalSubjects)) return Array.Empty<string>();
                return SelectedOptionalSubjects
                    .Split(',', StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => s.Trim())
                    .ToArray();
            }
        }

        // --- Mark storage ---
        public Dictionary<int, decimal?> Marks { get; set; } = new();

        // Components whose marks changed
        public HashSet<int> DirtyComponents { get; } = new();

        // --- UI state ---
        private bool _isDirty;
        public bool IsDirty
        {
            get => _isDirty;
            // Notifies on every assignment, even when unchanged. Neither the indexer nor SetMark
            // sets it.
            set { _isDirty = value; OnPropertyChanged(nameof(IsDirty)); }
        }

        // --- Indexer used by XAML/Code ---
        // Setting a value stores the mark and notifies UI.
        public decimal? this[int componentId]
        {
            // Returns null both for a component with no entry and for one stored as null.
            get => Marks.TryGetValue(componentId, out var v) ? v : null;
            set
            {
                // Writes even when the value is unchanged and does not touch DirtyComponents. The
                // Item[id] name refreshes bindings to that single index.
                Marks[componentId] = value;
                OnPropertyChanged($"Item[{componentId}]");
            }
        }

        public void SetMark(int componentId, decimal? value)
        {
            // A missing key counts as a change even when the new value is null. SetMark(5, null)
            // on a fresh row adds entry 5 and dirties component 5, while an equal existing value
            // leaves everything as is.
            if (!Marks.TryGetValue(componentId, out var oldVal) || oldVal != value)
            {
                Marks[componentId] = value;
                DirtyComponents.Add(componentId);
                // Raises Marks, not an Item[...] name, so only bindings that go through the Marks
                // property see this write.
                OnPropertyChanged(nameof(Marks));
            }
        }


        // --- INotifyPropertyChanged ---
        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnPropertyChanged(string name) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        /// <summary>
        /// For callers that change the Marks dictionary directly, since edits to the dictionary
        /// raise nothing themselves.
        /// </summary>
        public void NotifyMarksChanged() => OnPropertyChanged(nameof(Marks));
    }

    public class StudentMarksGridRow : INotifyPropertyChanged
    {
        public int StudentTermId { get; set; }
        public string StudentNumber { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        /// <summary>
        /// Computed on each read and never announced, so changing FirstName or LastName does not
        /// refresh a bound FullName.
        /// </summary>
        public string FullName => FirstName + " " + LastName;

        // Keyed by ComponentId → numeric mark or null
        public Dictionary<int, decimal?> Marks { get; set; } = new();

        private bool _isDirty;
        public bool IsDirty
        {
            get => _isDirty;
            set { _isDirty = value; OnPropertyChanged(nameof(IsDirty)); }
        }

        public void SetMark(int componentId, decimal? value)
        {
            // Unlike GridRowModel.SetMark, this writes and dirties the row even when the value is
            // unchanged.
            Marks[componentId] = value;
            IsDirty = true;
            OnPropertyChanged(nameof(Marks));
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnPropertyChanged(string n)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    }
}
