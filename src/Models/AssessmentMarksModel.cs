/*
 * Holds one student's term marks as a bindable row and keeps the derived columns in step with the
 * raw ones. Setting P1–P4 or E marks the row dirty, raises its own change, then calls
 * RecomputeDerivedMarks. That method rebuilds A, C, T, G and R from the current values and raises
 * a change only for those that moved. A, C, T, G and R can also be set directly, but any later
 * edit to P1–P4 or E overwrites them. IsDirty is raised only when it flips, and nothing here sets
 * it back to false.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.ComponentModel;

namespace ObvoTix.Models
{
    public class AssessmentMarksModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Identity and name properties notify on every assignment but leave IsDirty alone, so
        /// loading them does not count as an edit.
        /// </summary>
        private int _studentTermId;
        public int StudentTermId { get => _studentTermId; set { _studentTermId = value; OnPropertyChanged(); } }

        private string _studentNumber = string.Empty;
        public string StudentNumber { get => _studentNumber; set { _studentNumber = value; OnPropertyChanged(); } }

        private string _firstName = string.Empty;
        public string FirstName { get => _firstName; set { _firstName = value; OnPropertyChanged(); } }

        private string _lastName = string.Empty;
        public string LastName { get => _lastName; set { _lastName = value; OnPropertyChanged(); } }

        private string _otherName = string.Empty;
        public string OtherName { get => _otherName; set { _otherName = value; OnPropertyChanged(); } }

        private int? _p1;
        /// <summary>
        /// Each mark setter sets IsDirty even when the new value equals the old one. It notifies
        /// before recomputing, so the raw change is seen before the derived ones.
        /// </summary>
        public int? P1 { get => _p1; set { _p1 = value; IsDirty = true; OnPropertyChanged(); RecomputeDerivedMarks(); } }

        private int? _p2;
        public int? P2 { get => _p2; set { _p2 = value; IsDirty = true; OnPropertyChanged(); RecomputeDerivedMarks(); } }

        private int? _p3;
        public int? P3 { get => _p3; set { _p3 = value; IsDirty = true; OnPropertyChanged(); RecomputeDerivedMarks(); } }

        private int? _p4;
        public int? P4 { get => _p4; set { _p4 = value; IsDirty = true; OnPropertyChanged(); RecomputeDerivedMarks(); } }

        private int? _p5;
        /// <summary>
        /// P5 takes no part in the average and does not trigger a recompute; setting it only marks
        /// the row dirty and notifies.
        /// </summary>
        public int? P5
        {
            get => _p5;
            set
            {
                _p5 = value;
                IsDirty = true;
                OnPropertyChanged();
            }
        }

        private int? _a;
        /// <summary>
        /// Derived column; a direct write stands only until the next recompute replaces it.
        /// </summary>
        public int? A { get => _a; set { _a = value; IsDirty = true; OnPropertyChanged(); } }

        private int? _c;
        public int? C { get => _c; set { _c = value; IsDirty = true; OnPropertyChanged(); } }

        private int? _e;
        public int? E { get => _e; set { _e = value; IsDirty = true; OnPropertyChanged(); RecomputeDerivedMarks(); } }

        private int? _t;
        public int? T { get => _t; set { _t = value; IsDirty = true; OnPropertyChanged(); } }

        private int? _g;
        public int? G { get => _g; set { _g = value; IsDirty = true; OnPropertyChanged(); } }

        private int? _r;
        public int? R { get => _r; set { _r = value; IsDirty = true; OnPropertyChanged(); } }

        private int? _i;
        public int? I { get => _i; set { _i = value; IsDirty = true; OnPropertyChanged(); } }

        private bool _isRecomputing;
        private bool _isDirty;

        public event PropertyChangedEventHandler? PropertyChanged;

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

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        private void RecomputeDerivedMarks()
        {
            // A PropertyChanged handler that writes P1–P4 or E during the notifications below
            // would call back in here. The flag makes that nested call return at once, and finally
            // clears it even if a handler throws.
            if (_isRecomputing) return;                 // Prevent recursion
            try
            {
                _isRecomputing = true;

                // Average of available P's: P1..P4
                var pvals = new[] { P1, P2, P3, P4 }.Where(v => v.HasValue).Select(v => v!.Value).ToList();

                // Blank papers are skipped rather than counted as zero: P1=67, P2=72, P4=58 with
                // P3 blank gives 197/3 ≈ 65.67, so A=66. AwayFromZero turns a .5 average up, so
                // papers of 62 and 63 give 63. With no papers at all A is null, and so is every
                // derived value below.
                int? a = pvals.Count != 0 ? (int?)System.Math.Round(pvals.Average(), MidpointRounding.AwayFromZero) : null;

                // Continuous Assessment C = round(A * 0.2)
                var c = a.HasValue ? (int?)System.Math.Round(a.Value * 0.2, MidpointRounding.AwayFromZero) : null;

                // Total T = C + E (if both present)
                var t = (c.HasValue && E.HasValue) ? (c.Value + E.Value) : (int?)null;

                // Grade G (1..9 scale)
                var g = ComputeGradePoint(t);

                // Remark R
                var r = ComputeRemarkCode(t);

                // Assign if different
                if (A != a) { _a = a; IsDirty = true; OnPropertyChanged(nameof(A)); }
                // Backing fields are written directly so the public setters, and another
                // recompute, are not triggered. Continuing the example, C = round(66 × 0.2 = 13.2)
                // = 13, and with E=60, T = 73, G = 3 and R = 2.
                if (C != c) { _c = c; IsDirty = true; OnPropertyChanged(nameof(C)); }
                if (T != t) { _t = t; IsDirty = true; OnPropertyChanged(nameof(T)); }
                if (G != g) { _g = g; IsDirty = true; OnPropertyChanged(nameof(G)); }
                if (R != r) { _r = r; IsDirty = true; OnPropertyChanged(nameof(R)); }
            }
            finally
            {
                _isRecomputing = false;
            }
        }

        // Grading helpers
        private static int? ComputeGradePoint(int? total)
        {
            // A null total, meaning C or E is missing, yields no grade.
            if (total is null) return null;
            int x = total.Value;
            if (x >= 80) return 1;
            if (x >= 75) return 2;
            if (x >= 70) return 3;
            if (x >= 65) return 4;
            if (x >= 60) return 5;
            if (x >= 55) return 6;
            if (x >= 50) return 7;
            if (x >= 45) return 8;
            // Any total under 45, including a negative one, lands here. There is no upper bound,
            // so totals above 100 still grade 1.
            return 9;
        }

        private static int? ComputeRemarkCode(int? total)
        {
            // Uses wider bands than the grade point: a total of 73 is grade 3 but remark 2.
            if (total is null) return null;
            int x = total.Value;
            if (x >= 80) return 1;   // Excellent
            if (x >= 70) return 2;   // Very Good
            if (x >= 60) return 3;   // Good
            if (x >= 50) return 4;   // Fair
            if (x >= 40) return 5;   // Poor
            return 6;                // Very Poor
        }
    }
}
