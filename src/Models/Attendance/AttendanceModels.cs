/*
 * Holds the attendance row models used for registers, monthly summaries and weekly grids.
 * WeeklyAttendanceRow keeps every mark in one dictionary keyed by date and session number. Its 21
 * fixed day-and-session properties and its seven day properties that follow SelectedSessionNo all
 * read and write through the same indexer, which normalizes the mark, sets IsDirty and raises a
 * change for Days. Changing WeekStartDate or SelectedSessionNo stores nothing; it only re-raises
 * the property names whose keys now point elsewhere, so bound views read them again.
 * AttendanceBase offers a dirty-tracking setter for derived models, the register and monthly rows
 * are plain value carriers, and WeeklyAttendanceRow1 keeps one flag per exact date-time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ObvoTix.Models.Attendance
{
    /// <summary>
    /// Base for models that notify bindings and track unsaved edits. Derived properties route their
    /// setters through SetDirty.
    /// </summary>
    public abstract class AttendanceBase : INotifyPropertyChanged
    {
        // [these are base fields and properties]
        protected bool _isDirty;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Raises its own change only when the flag actually flips, so repeated SetDirty calls
        /// after the first edit add no further IsDirty notifications. Setting it back to false is
        /// left to the caller and also raises once.
        /// </summary>
        public bool IsDirty
        {
            get => _isDirty;
            set
            {
                if (_isDirty != value)
                {
                    _isDirty = value;
                    OnPropertyChanged(nameof(IsDirty));
                }
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

       

        /// <summary>
        /// Assigns the field only when Equals reports a different value, so assigning the current
        /// value raises nothing and leaves IsDirty alone. Value types are boxed for the comparison,
        /// and strings are compared by content.
        /// </summary>
        protected void SetDirty<T>(
            ref T field,
            T value,
            [CallerMemberName] string? name = null)
        {
            if (Equals(field, value))
                return;

            field = value;

            // IsDirty is set before the property event, so a handler that reacts to the property
            // name already sees the row as dirty.
            IsDirty = true;

            // The name comes from CallerMemberName, so when SetDirty is called from a property
            // setter the event carries that property's name without it being passed in.
            OnPropertyChanged(name);
        }
    }
}

namespace ObvoTix.Models.Attendance
{
    /// <summary>
    /// Flat register row. Its properties are auto-implemented, its strings start as null, and none
    /// of the setters raise PropertyChanged, so assignments made after binding are not announced.
    /// </summary>
    public class AttendanceRegisterRow : INotifyPropertyChanged
    {
        public int RowNo { get; set; }
        public string StudentNumber { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string OtherName { get; set; }
        public string AcademicYear { get; set; }
        public string Term { get; set; }
        public string Class { get; set; }
        public string Stream { get; set; }
        public string Section { get; set; }
        public string Category { get; set; }

        public string Morning { get; set; }
        public string Afternoon { get; set; }
        public string Evening { get; set; }
        public string Night { get; set; }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged(string n) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    }
}

namespace ObvoTix.Models.Attendance
{
    /// <summary>
    /// Summary row for a student's month. The counts, TotalMarked and AttendancePercentage are
    /// stored exactly as assigned; nothing in this class derives one from the others.
    /// </summary>
    public class MonthlyAttendanceRow
    {
        public int RowNum { get; set; }
        public string StudentNumber { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string OtherName { get; set; } = "";
        public string AcademicYear { get; set; } = "";
        public string Term { get; set; } = "";
        public string Class { get; set; } = "";
        public string Stream { get; set; } = "";

        /// <summary>
        /// Trim removes only outer spaces. For example, LastName "A", FirstName "" and OtherName
        /// "C" give "A  C" with the double space kept, while LastName "A", FirstName "B" and an
        /// empty OtherName give "A B" from "A B ".
        /// </summary>
        public string StudentName =>
            $"{LastName} {FirstName} {OtherName}".Trim();

        public int PresentCount { get; set; }

        public int AbsentCount { get; set; }
        public int HolidayCount { get; set; }
        public int WeekendCount { get; set; }
        public int TotalMarked { get; set; }

        public decimal AttendancePercentage { get; set; }
    }
}

namespace ObvoTix.Models.Attendance
{
    /// <summary>
    /// Weekly grid row covering seven days from WeekStartDate with three sessions per day, all
    /// backed by the Days dictionary.
    /// </summary>
    public class WeeklyAttendanceRow : INotifyPropertyChanged
    {
        public int RowNum { get; set; }
        public int AttendanceId { get; set; }

        public string StudentName =>
            $"{LastName} {FirstName} {OtherName}".Trim();

        /// <summary>
        /// Session codes are index-aligned with SessionNames, so Sessions[i] pairs with
        /// SessionNames[i]. Each read of either property builds a new array.
        /// </summary>
        public static string[] Sessions =>
          ["1", "2", "3"];

        public static string[] SessionNames =>
            ["Morning", "Afternoon", "Evening"];

        public string StudentNumber { get; set; } = "";
        public string AcademicYear { get; set; } = "";
        public string Term { get; set; } = "";
        public string Class { get; set; } = "";
        public string Stream { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string OtherName { get; set; } = "";

        // =========================
        // WEEK
        // =========================

        private DateTime _weekStartDate;

        /// <summary>
        /// Stores only the date part, so a value that carries a time of day still lines up with the
        /// yyyy-MM-dd keys used by the indexer.
        /// </summary>
        public DateTime WeekStartDate
        {
            get => _weekStartDate;
            set
            {
                // Compared against value.Date, so reassigning the same day at a different time
                // changes nothing and raises nothing.
                if (_weekStartDate == value.Date)
                    return;

                _weekStartDate = value.Date;

                // Both groups are raised because every day property derives its key from
                // WeekStartDate. The stored marks stay in Days and reappear if the same week is
                // set again.
                RaiseAllDayProperties();
                RaiseCurrentSessionDayProperties();
            }
        }

        // stores only real values:
        // P, A, H, W
        public Dictionary<string, string> Days { get; set; }
            = new();

        // =========================
        // DIRTY
        // =========================

        private bool _isDirty;

        /// <summary>
        /// Within this class it is set to true by every indexer write and never cleared. The
        /// indexer sets it even when the written mark equals the stored one.
        /// </summary>
        public bool IsDirty
        {
            get => _isDirty;
            set
            {
                if (_isDirty == value)
                    return;

                _isDirty = value;
                OnPropertyChanged(nameof(IsDirty));
            }
        }

        // =========================
        // STORAGE HELPERS
        // =========================

        public string this[DateTime date, int session]
        {
            get
            {
                // The key is the date as yyyy-MM-dd, then a hyphen and the session number, so
                // session 2 of a day ends in "-2". Any time of day in the date is dropped by the
                // format.
                string key =
                    $"{date:yyyy-MM-dd}-{session}";

                // A missing key reads as "", which is the same value a stored blank returns, so
                // the getter gives the same result for an unmarked slot and a cleared one.
                return Days.TryGetValue(key, out string? value)
                    ? value
                    : "";
            }

            set
            {
                string key =
                    $"{date:yyyy-MM-dd}-{session}";

                // Unrecognized or blank input is written as "" under the key rather than removing
                // the entry, so the key stays in Days.
                Days[key] =
                    Normalize(value);

                // Marks the row dirty on every write, including a write of the same mark.
                IsDirty = true;

                // Raises Days rather than a day name. The named wrappers raise their own names
                // afterwards, so a write through the indexer alone raises only Days, plus IsDirty
                // when that flag first flips.
                PropertyChanged?.Invoke(
                    this,
                    new PropertyChangedEventArgs(
                        nameof(Days)));
            }
        }

        /// <summary>
        /// Maps input to one of P, A, H, W or "". For example, " present " is trimmed and
        /// uppercased to "PRESENT" and becomes "P", "p" becomes "P", and "x" or "Late" fall through
        /// to "".
        /// </summary>
        private static string Normalize(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return "";

            value = value.Trim().ToUpper();

            return value switch
            {
                "P" => "P",
                "A" => "A",
                "H" => "H",
                "W" => "W",

                "PRESENT" => "P",
                "ABSENT" => "A",
                "HOLIDAY" => "H",
                "WEEKEND" => "W",

                _ => ""
            };
        }

        // session disabled?
        public bool IsSessionEnabled(
            DateTime date,
            int session)
        {
            // Uses the same key format as the indexer, so DisabledDays has to hold strings in that
            // yyyy-MM-dd-session form. An empty set means every session is enabled.
            string key =
                $"{date:yyyy-MM-dd}-{session}";

            return !DisabledDays.Contains(key);
        }

        /// <summary>
        /// The indexer does not consult this set, so writes to a slot listed here are still stored.
        /// </summary>
        public HashSet<string> DisabledDays { get; set; }
            = new();

        // =========================
        // PER-SESSION DAY PROPERTIES
        // =========================

        public string MonS1
        {
            // Mon properties use WeekStartDate itself, and Tue through Sun add one to six days.
            // Each setter raises its own name after the indexer has raised Days.
            get => this[WeekStartDate, 1];
            set
            {
                this[WeekStartDate, 1] = value;
                OnPropertyChanged(nameof(MonS1));
            }
        }

        public string MonS2
        {
            get => this[WeekStartDate, 2];
            set
            {
                this[WeekStartDate, 2] = value;
                OnPropertyChanged(nameof(MonS2));
            }
        }

        public string MonS3
        {
            get => this[WeekStartDate, 3];
            set
            {
                this[WeekStartDate, 3] = value;
                OnPropertyChanged(nameof(MonS3));
            }
        }


        public string TueS1
        {
            // The date is computed on each access, so these properties follow WeekStartDate
            // without keeping any state of their own.
            get => this[WeekStartDate.AddDays(1), 1];
            set
            {
                this[WeekStartDate.AddDays(1), 1] = value;
                OnPropertyChanged(nameof(TueS1));
            }
        }

        public string TueS2
        {
            get => this[WeekStartDate.AddDays(1), 2];
            set
            {
                this[WeekStartDate.AddDays(1), 2] = value;
                OnPropertyChanged(nameof(TueS2));
            }
        }

        public string TueS3
        {
            get => this[WeekStartDate.AddDays(1), 3];
            set
            {
                this[WeekStartDate.AddDays(1), 3] = value;
                OnPropertyChanged(nameof(TueS3));
            }
        }



        public string WedS1
        {
            get => this[WeekStartDate.AddDays(2), 1];
            set
            {
                this[WeekStartDate.AddDays(2), 1] = value;
                OnPropertyChanged(nameof(WedS1));
            }
        }

        public string WedS2
        {
            get => this[WeekStartDate.AddDays(2), 2];
            set
            {
                this[WeekStartDate.AddDays(2), 2] = value;
                OnPropertyChanged(nameof(WedS2));
            }
        }

        public string WedS3
        {
            get => this[WeekStartDate.AddDays(2), 3];
            set
            {
                this[WeekStartDate.AddDays(2), 3] = value;
                OnPropertyChanged(nameof(WedS3));
            }
        }



        public string ThuS1
        {
            get => this[WeekStartDate.AddDays(3), 1];
            set
            {
                this[WeekStartDate.AddDays(3), 1] = value;
                OnPropertyChanged(nameof(ThuS1));
            }
        }

        public string ThuS2
        {
            get => this[WeekStartDate.AddDays(3), 2];
            set
            {
                this[WeekStartDate.AddDays(3), 2] = value;
                OnPropertyChanged(nameof(ThuS2));
            }
        }

        public string ThuS3
        {
            get => this[WeekStartDate.AddDays(3), 3];
            set
            {
                this[WeekStartDate.AddDays(3), 3] = value;
                OnPropertyChanged(nameof(ThuS3));
            }
        }



        public string FriS1
        {
            get => this[WeekStartDate.AddDays(4), 1];
            set
            {
                this[WeekStartDate.AddDays(4), 1] = value;
                OnPropertyChanged(nameof(FriS1));
            }
        }

        public string FriS2
        {
            get => this[WeekStartDate.AddDays(4), 2];
            set
            {
                this[WeekStartDate.AddDays(4), 2] = value;
                OnPropertyChanged(nameof(FriS2));
            }
        }

        public string FriS3
        {
            get => this[WeekStartDate.AddDays(4), 3];
            set
            {
                this[WeekStartDate.AddDays(4), 3] = value;
                OnPropertyChanged(nameof(FriS3));
            }
        }



        public string SatS1
        {
            get => this[WeekStartDate.AddDays(5), 1];
            set
            {
                this[WeekStartDate.AddDays(5), 1] = value;
                OnPropertyChanged(nameof(SatS1));
            }
        }

        public string SatS2
        {
            get => this[WeekStartDate.AddDays(5), 2];
            set
            {
                this[WeekStartDate.AddDays(5), 2] = value;
                OnPropertyChanged(nameof(SatS2));
            }
        }

        public string SatS3
        {
            get => this[WeekStartDate.AddDays(5), 3];
            set
            {
                this[WeekStartDate.AddDays(5), 3] = value;
                OnPropertyChanged(nameof(SatS3));
            }
        }



        public string SunS1
        {
            get => this[WeekStartDate.AddDays(6), 1];
            set
            {
                this[WeekStartDate.AddDays(6), 1] = value;
                OnPropertyChanged(nameof(SunS1));
            }
        }

        public string SunS2
        {
            get => this[WeekStartDate.AddDays(6), 2];
            set
            {
                this[WeekStartDate.AddDays(6), 2] = value;
                OnPropertyChanged(nameof(SunS2));
            }
        }

        public string SunS3
        {
            get => this[WeekStartDate.AddDays(6), 3];
            set
            {
                this[WeekStartDate.AddDays(6), 3] = value;
                OnPropertyChanged(nameof(SunS3));
            }
        }

        /// <summary>
        /// Raises all 21 fixed day-and-session names, so a bound seven-by-three grid reads every
        /// cell again for the new week.
        /// </summary>
        private void RaiseAllDayProperties()
        {
            OnPropertyChanged(nameof(MonS1)); OnPropertyChanged(nameof(MonS2)); OnPropertyChanged(nameof(MonS3));
            OnPropertyChanged(nameof(TueS1)); OnPropertyChanged(nameof(TueS2)); OnPropertyChanged(nameof(TueS3));
            OnPropertyChanged(nameof(WedS1)); OnPropertyChanged(nameof(WedS2)); OnPropertyChanged(nameof(WedS3));
            OnPropertyChanged(nameof(ThuS1)); OnPropertyChanged(nameof(ThuS2)); OnPropertyChanged(nameof(ThuS3));
            OnPropertyChanged(nameof(FriS1)); OnPropertyChanged(nameof(FriS2)); OnPropertyChanged(nameof(FriS3));
            OnPropertyChanged(nameof(SatS1)); OnPropertyChanged(nameof(SatS2)); OnPropertyChanged(nameof(SatS3));
            OnPropertyChanged(nameof(SunS1)); OnPropertyChanged(nameof(SunS2)); OnPropertyChanged(nameof(SunS3));
        }

        // =========================
        // INotifyPropertyChanged
        // =========================

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Shared by the properties here; the indexer invokes PropertyChanged directly instead and
        /// passes Days.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(
                this,
                new PropertyChangedEventArgs(name));
        }











        // =========================
        // SESSION SELECTOR
        // =========================

        private int _selectedSessionNo = 1;

        /// <summary>
        /// Chooses which session the seven day properties Mon to Sun read and write. For example,
        /// changing it from 1 to 2 makes Mon read the key for WeekStartDate that ends in "-2". Any
        /// int is accepted and used as written in the key.
        /// </summary>
        public int SelectedSessionNo
        {
            get => _selectedSessionNo;

            set
            {
                if (_selectedSessionNo == value)
                    return;

                _selectedSessionNo = value;



                // Only the seven day properties are raised again; the fixed S1 to S3 properties do
                // not depend on the selection.
                RaiseCurrentSessionDayProperties();

            }
        }

        // day-name bindings
        // These return "P", "A", "H", "W"


        // Mon, Tue, Wed... depends on SelectedSessionNo
        public string Mon
        {
            // Writing Mon while SelectedSessionNo is 1 stores the same key as MonS1, but only Mon
            // and Days are raised, not MonS1.
            get => this[WeekStartDate, SelectedSessionNo];
            set
            {
                this[WeekStartDate, SelectedSessionNo] = value;
                OnPropertyChanged(nameof(Mon));
            }
        }

        public string Tue
        {
            get => this[WeekStartDate.AddDays(1), SelectedSessionNo];
            set
            {
                this[WeekStartDate.AddDays(1), SelectedSessionNo] = value;
                OnPropertyChanged(nameof(Tue));
            }
        }

        public string Wed
        {
            get => this[WeekStartDate.AddDays(2), SelectedSessionNo];
            set
            {
                this[WeekStartDate.AddDays(2), SelectedSessionNo] = value;
                OnPropertyChanged(nameof(Wed));
            }
        }

        public string Thu
        {
            get => this[WeekStartDate.AddDays(3), SelectedSessionNo];
            set
            {
                this[WeekStartDate.AddDays(3), SelectedSessionNo] = value;
                OnPropertyChanged(nameof(Thu));
            }
        }

        public string Fri
        {
            get => this[WeekStartDate.AddDays(4), SelectedSessionNo];
            set
            {
                this[WeekStartDate.AddDays(4), SelectedSessionNo] = value;
                OnPropertyChanged(nameof(Fri));
            }
        }

        public string Sat
        {
            get => this[WeekStartDate.AddDays(5), SelectedSessionNo];
            set
            {
                this[WeekStartDate.AddDays(5), SelectedSessionNo] = value;
                OnPropertyChanged(nameof(Sat));
            }
        }

        public string Sun
        {
            get => this[WeekStartDate.AddDays(6), SelectedSessionNo];
            set
            {
                this[WeekStartDate.AddDays(6), SelectedSessionNo] = value;
                OnPropertyChanged(nameof(Sun));
            }
        }



        /// <summary>
        /// Called when either WeekStartDate or SelectedSessionNo changes, since both parts of the
        /// key feed these seven properties.
        /// </summary>
        private void RaiseCurrentSessionDayProperties()
        {
            OnPropertyChanged(nameof(Mon));
            OnPropertyChanged(nameof(Tue));
            OnPropertyChanged(nameof(Wed));
            OnPropertyChanged(nameof(Thu));
            OnPropertyChanged(nameof(Fri));
            OnPropertyChanged(nameof(Sat));
            OnPropertyChanged(nameof(Sun));
        }
    }
}




namespace ObvoTix.Models.Attendance
{
    /// <summary>
    /// Separate weekly row that holds one bool per date-time rather than P/A/H/W marks per session.
    /// </summary>
    public class WeeklyAttendanceRow1 : INotifyPropertyChanged
    {
        public string StudentNumber { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        /// <summary>
        /// Joined with a single space and not trimmed, so an empty FirstName leaves a trailing
        /// space.
        /// </summary>
        public string FullName => LastName +" "+ FirstName;

        // Dynamic day values
        public Dictionary<string, bool> Days { get; set; } = new();

        // Disabled dates
        public HashSet<DateTime> DisabledDays { get; set; } = new();

        public bool this[DateTime date]
        {
            get
            {
                // The key includes the time to the second, so two DateTime values on the same day
                // with different times map to different entries.
                string key = date.ToString("yyyy-MM-ddTHH:mm:ss");
                // A missing key and a stored false both read as false.
                return Days.TryGetValue(key, out var v) && v;
            }
            set
            {
                string key = date.ToString("yyyy-MM-ddTHH:mm:ss");
                // Raises no change notification and does not consult DisabledDays.
                Days[key] = value;
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
