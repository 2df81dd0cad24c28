/*
 * Holds the fixed option lists that WPF pickers bind to and works out default year, term and class
 * when constructed. The constructor fills each list and then derives defaults from it, so every
 * Set call must run after the Generate call it reads from. Only DefaultTerm raises
 * PropertyChanged. DefaultYear and DefaultClass are set once and do not notify bound views when
 * changed. The two picker helpers select a default in a ComboBox by its position in the matching
 * list.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using ObvoTix.Models.Assessment;
using System.Windows.Controls;

namespace ObvoTix.Services
{
    public class PickerDataService : INotifyPropertyChanged
    {
        /// <summary>
        /// Plain auto-properties: assigning them later does not refresh bindings, unlike
        /// DefaultTerm.
        /// </summary>
        public string DefaultYear { get; set; }
         public string DefaultClass { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when none is passed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        // Term properties
        private string _defaultTerm = string.Empty;
        public string DefaultTerm
        {
            get => _defaultTerm;
            set
            {
                _defaultTerm = value;
                OnPropertyChanged(nameof(DefaultTerm));
            }
        }

        /// <summary>
        /// Clear and Add on these collections notify bound views, but replacing a whole collection
        /// through its setter raises no notification.
        /// </summary>
        public ObservableCollection<string> Years { get; set; } = new();
        public ObservableCollection<string> Terms { get; set; } = new();
        public ObservableCollection<string> Classes { get; set; } = new();
        public ObservableCollection<string> Streams { get; set; } = new();
        public ObservableCollection<string> Houses { get; set; } = new();
        public ObservableCollection<string> Categories { get; set; } = new();
        public ObservableCollection<string> Genders { get; set; } = new();
        public ObservableCollection<string> Sections { get; set; } = new();
        public ObservableCollection<string> Statuses { get; set; } = new();
        public ObservableCollection<string> Subjects { get; set; } = new();

        /// <summary>
        /// Papers and Components start empty and are not filled anywhere in this class.
        /// </summary>
        public ObservableCollection<SubjectPaper> Papers { get; set; } = new();
        public ObservableCollection<PaperComponent> Components { get; set; } = new();

        public PickerDataService()
        {
            GenerateYears();
            GenerateTerms();
            // Must follow GenerateYears, because it looks up the current year in Years.
            SetDefaultYear();
            SetDefaultTermBasedOnMonth();
            GenerateClasses();
            // Must follow GenerateClasses, otherwise the list is empty and the fallback value is
            // used.
            SetDefaultClass();
            GenerateStreams();
            GenerateHouses();
            GenerateCategories();
            GenerateGender();
            GenerateSection();
            GenerateSubject();
            GenerateStatus();
        }

        private void GenerateYears()
        {
            // With current year Y, the list becomes "", Y-5 … Y, which is seven entries.
            var currentYear = DateTime.Now.Year;
            var startYear = currentYear - 5;

            Years.Clear();
            // The blank entry sits first here, so index 0 means no selection.
            Years.Add(""); // Placeholder for empty selection
            for (int y = startYear; y <= currentYear; y++)
            {
                Years.Add(y.ToString());
            }
        }

        private void SetDefaultYear()
        {
            var currentYear = DateTime.Now.Year.ToString();
            // GenerateYears always adds the current year, so the fallback runs only if the year
            // changes between the two calls, and it would then pick the blank placeholder.
            if (Years.IndexOf(currentYear) >= 0)
            {
                DefaultYear = currentYear;
                return;
            }


            DefaultYear = Years.FirstOrDefault();
        }

        private void GenerateTerms()
        {
            Terms.Clear();
            Terms.Add("TERM ONE");
            Terms.Add("TERM TWO");
            Terms.Add("TERM THREE");
        }

        private void SetDefaultTermBasedOnMonth()
        {
            var month = DateTime.Now.Month;
            // January to May maps to term one, June to August to term two, and September to
            // December to term three, so month 7 gives "TERM TWO". All twelve months are covered,
            // so DefaultTerm is always set.
            if (month >= 1 && month <= 5)
            {
                DefaultTerm = "TERM ONE";
            }
            else if (month >= 6 && month <= 8)
            {
                DefaultTerm = "TERM TWO";
            }
            else if (month >= 9 && month <= 12)
            {
                DefaultTerm = "TERM THREE";
            }
        }

        public void SetDefaultTermInPicker(ComboBox termComboBox)
        {
            if (DefaultTerm != null && termComboBox != null)
            {
                // Selection is by position, so it picks the right item only if the ComboBox lists
                // Terms in the same order.
                var index = Terms.IndexOf(DefaultTerm);
                if (index >= 0)
                {
                    termComboBox.SelectedIndex = index;
                }
            }
        }

        public void SetDefaultYearInPicker(ComboBox yearComboBox)
        {
            if (DefaultYear != null && yearComboBox != null)
            {
                // Same positional rule as for terms, against the Years list with its blank entry
                // at index 0.
                var index = Years.IndexOf(DefaultYear);
                if (index >= 0)
                {
                    yearComboBox.SelectedIndex = index;
                }
            }
        }

        private void SetDefaultClass()
        {
            // Classes is already filled when the constructor calls this, so the first non-empty
            // entry, "NURSERY", becomes the default. "SENIOR ONE" is used only when no non-empty
            // class exists.
            DefaultClass = Classes.FirstOrDefault(c => !string.IsNullOrEmpty(c)) ?? "SENIOR ONE";
        }

        private void GenerateClasses()
        {
            Classes.Clear();
            Classes.Add("NURSERY");
            Classes.Add("BABY");
            Classes.Add("MIDDLE");
            Classes.Add("TOP");
            Classes.Add("PRIMARY ONE");
            Classes.Add("PRIMARY TWO");
            Classes.Add("PRIMARY THREE");
            Classes.Add("PRIMARY FOUR");
            Classes.Add("PRIMARY FIVE");
            Classes.Add("PRIMARY SIX");
            Classes.Add("PRIMARY SEVEN");
            Classes.Add("SENIOR ONE");
            Classes.Add("SENIOR TWO");
            Classes.Add("SENIOR THREE");
            Classes.Add("SENIOR FOUR");
            Classes.Add("SENIOR FIVE");
            Classes.Add("SENIOR SIX");
            // The blank choice sits last here, as in Streams, Houses and Subjects, but first in
            // Years, Categories, Genders and Sections, so index-based code must not assume either
            // position.
            Classes.Add("");
        }

        private void GenerateStreams()
        {
            Streams.Clear();
            Streams.Add("EAST");
            Streams.Add("NORTH");
            Streams.Add("SOUTH");
            Streams.Add("WEST");
            Streams.Add("");
        }

        private void GenerateHouses()
        {
            Houses.Clear();
            Houses.Add("LUMUMBA");
            Houses.Add("NKRUMAH");
            Houses.Add("NYERERE");
            Houses.Add("MANDELA");
            Houses.Add("");
        }

        private void GenerateCategories()
        {
            Categories.Clear();
            Categories.Add("");
            Categories.Add("ARTS");
            Categories.Add("SCIENCES");
        }

        private void GenerateGender()
        {
            Genders.Clear();
            Genders.Add("");
            Genders.Add("MALE");
            Genders.Add("FEMALE");
            // "ALL" is offered alongside the blank entry as its own choice.
            Genders.Add("ALL");
        }

         private void GenerateSection()
        {
            Sections.Clear();
            Sections.Add("");
            Sections.Add("BOARDING");
            Sections.Add("DAY");
            Sections.Add("ALL");
        }

        private void GenerateStatus()
        {
            Statuses.Clear();
            // Statuses has no blank entry, so a picker bound to it always offers a concrete
            // status.
            Statuses.Add("ACTIVE");
            Statuses.Add("INACTIVE");
        }

        private void GenerateSubject()
        {
            Subjects.Clear();
            Subjects.Add("ENGLISH");
            Subjects.Add("MATHEMATICS");
            Subjects.Add("PHYSICS");
            Subjects.Add("CHEMISTRY");
            Subjects.Add("BIOLOGY");
            Subjects.Add("GEOGRAPHY");
            Subjects.Add("HISTORY");
            Subjects.Add("ENTREPRENEURSHIP");
            Subjects.Add("PHYSICAL EDUCATION");
            Subjects.Add("KISWAHILI");
            Subjects.Add("CRE");
            Subjects.Add("IRE");
            Subjects.Add("ICT");
            Subjects.Add("LUGANDA");
            Subjects.Add("LITERATURE");
            Subjects.Add("ART AND DESIGN");
            Subjects.Add("AGRICULTURE");
            Subjects.Add("ECONOMICS");
            Subjects.Add("GENERAL PAPER");
            Subjects.Add("SUBSIDIARY MATH");
            Subjects.Add("SUBSIDIARY ICT");
            Subjects.Add("LITERACY I");
            Subjects.Add("LITERACY II");
            Subjects.Add("RE");
            Subjects.Add("SCIENCE");
            Subjects.Add("SST");
            Subjects.Add("");
        }
    }
}
