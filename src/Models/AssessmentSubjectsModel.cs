/*
 * Holds one student's term enrolment row: identity and class placement fields plus one boolean per
 * optional subject, for a check-box grid. The identity strings and ModifiedDate notify on every
 * assignment but never touch IsDirty, so filling a row from storage leaves it clean. Each subject
 * flag compares first, then sets IsDirty before raising its own change. Re-assigning an unchanged
 * value is therefore silent, and a listener on a flag already sees the row as dirty. SUB8 to
 * SUB18, RowNum and StudentTermId raise no notifications at all, and nothing in the class resets
 * IsDirty to false.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ObvoTix.Models
{ 

    public class AssessmentSubjectsModel : INotifyPropertyChanged
    {
        private string _studentNumber = string.Empty;
        public string StudentNumber
        {
            get => _studentNumber;
            set { _studentNumber = value; OnPropertyChanged(); }
        }

        private string _year = string.Empty;
        /// <summary>
        /// Exposed as AcademicYear though the backing field is _year; bindings must use the
        /// property name.
        /// </summary>
        public string AcademicYear
        {
            get => _year;
            set { _year = value; OnPropertyChanged(); }
        }

        private string _term = string.Empty;
        public string Term
        {
            get => _term;
            set { _term = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Class and Stream are independent free strings; nothing here checks that the stream
        /// belongs to the class.
        /// </summary>
        private string _class = string.Empty;
        public string Class
        {
            get => _class;
            set { _class = value; OnPropertyChanged(); }
        }

        private string _stream = string.Empty;
        public string Stream
        {
            get => _stream;
            set { _stream = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// RowNum and StudentTermId are plain auto-properties, so changing them after binding does
        /// not refresh the view.
        /// </summary>
        public int RowNum { get; set; }
        public int StudentTermId { get; set; }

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

        private string _otherName = string.Empty;
        public string OtherName
        {
            get => _otherName;
            set { _otherName = value; OnPropertyChanged(); }
        }

        private DateTime? _modifiedDate;
        /// <summary>
        /// Null until assigned; setting it notifies but does not mark the row dirty.
        /// </summary>
        public DateTime? ModifiedDate
        {
            get => _modifiedDate;
            set { _modifiedDate = value; OnPropertyChanged(); }
        }

        // UI helper bindings
        public string? SUB8 { get; set; }
        public string? SUB9 { get; set; }
        /// <summary>
        /// SUB9 to SUB18, like SUB8, start as null and their assignments are not announced. A view
        /// bound before they are filled will not see the later values.
        /// </summary>
        public string? SUB10 { get; set; }
        public string? SUB11 { get; set; }
        public string? SUB12 { get; set; }
        public string? SUB13 { get; set; }
        public string? SUB14 { get; set; }
        public string? SUB15 { get; set; }
        public string? SUB16 { get; set; }
        public string? SUB17 { get; set; }
        public string? SUB18 { get; set; }

        private bool _entrepreneurship;
        /// <summary>
        /// Flag setters return early on an unchanged value, so neither IsDirty nor PropertyChanged
        /// fires. When IsDirty does change, its notification is raised before the flag's own.
        /// </summary>
        public bool Entrepreneurship
        {
            get => _entrepreneurship;
            set
            {
                if (_entrepreneurship == value) return;
                _entrepreneurship = value;
                IsDirty = true;
                OnPropertyChanged();
            }
        }

        private bool _physicalEducation;
        public bool PhysicalEducation
        {
            get => _physicalEducation;
            set
            {
                if (_physicalEducation == value) return;
                _physicalEducation = value;
                IsDirty = true;
                OnPropertyChanged();
            }
        }

        private bool _computerStudies;
        public bool ComputerStudies
        {
            get => _computerStudies;
            set
            {
                if (_computerStudies == value) return;
                _computerStudies = value;
                IsDirty = true;
                OnPropertyChanged();
            }
        }

        private bool _artAndDesign;
        public bool ArtAndDesign
        {
            get => _artAndDesign;
            set
            {
                if (_artAndDesign == value) return;
                _artAndDesign = value;
                IsDirty = true;
                OnPropertyChanged();
            }
        }

        private bool _music;
        /// <summary>
        /// Same guarded pattern. Every subject flag is independent, and nothing here limits how
        /// many can be true at once.
        /// </summary>
        public bool Music
        {
            get => _music;
            set
            {
                if (_music == value) return;
                _music = value;
                IsDirty = true;
                OnPropertyChanged();
            }
        }

        private bool _french;
        public bool French
        {
            get => _french;
            set
            {
                if (_french == value) return;
                _french = value;
                IsDirty = true;
                OnPropertyChanged();
            }
        }

        private bool _arabic;
        public bool Arabic
        {
            get => _arabic;
            set
            {
                if (_arabic == value) return;
                _arabic = value;
                IsDirty = true;
                OnPropertyChanged();
            }
        }

        private bool _economics;
        public bool Economics
        {
            get => _economics;
            set
            {
                if (_economics == value) return;
                _economics = value;
                IsDirty = true;
                OnPropertyChanged();
            }
        }

        private bool _literatureInEnglish;
        public bool LiteratureInEnglish
        {
            get => _literatureInEnglish;
            set
            {
                if (_literatureInEnglish == value) return;
                _literatureInEnglish = value;
                IsDirty = true;
                OnPropertyChanged();
            }
        }

        private bool _kiswahili;
        public bool Kiswahili
        {
            get => _kiswahili;
            set
            {
                if (_kiswahili == value) return;
                _kiswahili = value;
                IsDirty = true;
                OnPropertyChanged();
            }
        }

        private bool _agriculture;
        public bool Agriculture
        {
            get => _agriculture;
            set
            {
                if (_agriculture == value) return;
                _agriculture = value;
                IsDirty = true;
                OnPropertyChanged();
            }
        }

        private bool _geography;
        public bool Geography
        {
            get => _geography;
            set
            {
                if (_geography == value) return;
                _geography = value;
                IsDirty = true;
                OnPropertyChanged();
            }
        }

        private bool _christianReligiousEducation;
        /// <summary>
        /// This flag and IslamicReligiousEducation can both be true; the class does not make them
        /// exclusive.
        /// </summary>
        public bool ChristianReligiousEducation
        {
            get => _christianReligiousEducation;
            set
            {
                if (_christianReligiousEducation == value) return;
                _christianReligiousEducation = value;
                IsDirty = true;
                OnPropertyChanged();
            }
        }

        private bool _islamicReligiousEducation;
        public bool IslamicReligiousEducation
        {
            get => _islamicReligiousEducation;
            set
            {
                if (_islamicReligiousEducation == value) return;
                _islamicReligiousEducation = value;
                IsDirty = true;
                OnPropertyChanged();
            }
        }

        private bool _luganda;
        public bool Luganda
        {
            get => _luganda;
            set
            {
                if (_luganda == value) return;
                _luganda = value;
                IsDirty = true;
                OnPropertyChanged();
            }
        }

        private bool _subsidiaryMath;
        /// <summary>
        /// The subsidiary flags follow the same pattern and are not linked to any of the main
        /// subject flags.
        /// </summary>
        public bool SubsidiaryMath
        {
            get => _subsidiaryMath;
            set
            {
                if (_subsidiaryMath == value) return;
                _subsidiaryMath = value;
                IsDirty = true;
                OnPropertyChanged();
            }
        }

        private bool _subsidiaryIct;
        public bool SubsidiaryIct
        {
            get => _subsidiaryIct;
            set
            {
                if (_subsidiaryIct == value) return;
                _subsidiaryIct = value;
                IsDirty = true;
                OnPropertyChanged();
            }
        }

        private bool _isDirty;
        /// <summary>
        /// Raised only when the value actually flips. Once a flag change sets it, it stays true
        /// until a caller assigns false.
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
        /// CallerMemberName fills in the calling property's name, so setters call this with no
        /// argument.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

}
