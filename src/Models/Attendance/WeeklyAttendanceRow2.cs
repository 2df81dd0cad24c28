/*
 * Stores one student's attendance marks in Days under text keys made of a date and a session
 * number, which can be read or written by date and session, by date alone, or by raw key. Each
 * setter stores the mark, sets IsDirty and raises PropertyChanged so bound views can refresh.
 * IsSessionEnabled checks DisabledDays using the same key format.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace ObvoTix.Models.Attendance
{
    public class WeeklyAttendanceRow2 : INotifyPropertyChanged
    {
        public int RowNum { get; set; }

        public int AttendanceId { get; set; }

        /// <summary>
        /// Both arrays are built anew on each access, so a caller that changes one does not affect
        /// later reads.
        /// </summary>
        public static string[] Sessions => new[] { "1", "2", "3" };
        public static string[] SessionNames => new[] { "Morning", "Afternoon", "Evening" };

        public bool this[System.DateTime date, int session]
        {
            get
            {
                // Session 2 on a given day produces that day's yyyy-MM-dd text followed by "-2".
                var key = $"{date:yyyy-MM-dd}-{session}";
                // A key that was never set reads as false.
                return Days.TryGetValue(key, out bool v) && v;
            }
            set
            {
                var key = $"{date:yyyy-MM-dd}-{session}";
                Days[key] = value;
                IsDirty = true;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Days)));
            }
        }
        public bool this[System.DateTime date]
        {
            // A date without a session maps to session 1.
            get => this[date, 1];
            set => this[date, 1] = value;
        }

        public string StudentNumber { get; set; } = "";
        public string AcademicYear { get; set; } = "";
        public string Term { get; set; } = "";
        public string Class { get; set; } = "";
        public string Stream { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string OtherName { get; set; } = "";

        public Dictionary<string, bool> Days { get; set; } = new();

        public event PropertyChangedEventHandler PropertyChanged;

        private bool _isDirty;
        public bool IsDirty
        {
            get => _isDirty;
            set { _isDirty = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDirty))); }
        }

        public bool this[string key]
        {
            get => Days.TryGetValue(key, out bool v) && v;
            set
            {
                Days[key] = value;
                IsDirty = true;
                // Unlike the date and session indexer, this one also raises an Item[key] notice
                // for the changed cell.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs($"Item[{key}]"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Days)));
            }
        }

        // Disabled session cells - key format "yyyy-MM-dd-session"
        public HashSet<string> DisabledDays { get; set; } = new();

        /// <summary>
        /// A cell is enabled unless its key is listed, so an empty set enables every cell.
        /// </summary>
        public bool IsSessionEnabled(System.DateTime date, int session)
        {
            var key = $"{date:yyyy-MM-dd}-{session}";
            return !DisabledDays.Contains(key);
        }
    }
}
