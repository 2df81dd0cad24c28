/*
 * Holds one editable fee structure row for a grid and tracks whether the user has changed it. Each
 * tracked setter calls MarkDirty only when SetProperty reports a change. MarkDirty raises IsDirty
 * unless IsLoadingRow is set. Callers that fill a row from data therefore set IsLoadingRow first,
 * assign the fields, clear it, and then set IsDirty themselves. FeeStructureId, Username and
 * ModifiedDate change without marking the row dirty, and CreatedDate reads and writes
 * ModifiedDate.
 */
using ObvoTix.ViewModels.Assessment;
using System;

namespace ObvoTix.ViewModels.Finance
{
    public class FeeStructureRecordViewModel : BaseViewModel
    {
        private string _academicYear = "";
        private string _term = "";
        private string _class = "";
        private string _feeName = "";
        private string _description = "";
        /// <summary>
        /// New rows start as ACTIVE; loaders overwrite this when the data carries a status.
        /// </summary>
        private string _status = "ACTIVE";
        private string _username = "";
        private DateTime _modifiedDate = DateTime.Now;

        /// <summary>
        /// While true, tracked setters still store their values but leave IsDirty alone.
        /// </summary>
        private bool _isLoadingRow;
        /// <summary>
        /// Once set, this stays true until a caller clears it. No setter resets it, so putting a
        /// field back to its old value leaves the row dirty.
        /// </summary>
        private bool _isDirty;

        private int _feeStructureId;
        private int _feeTypeId;
        private decimal _amount;
        private DateTime? _dueDate;
        private bool _isOptional;

        public bool IsLoadingRow
        {
            get => _isLoadingRow;
            set => SetProperty(ref _isLoadingRow, value);
        }

        public bool IsDirty
        {
            get => _isDirty;
            set => SetProperty(ref _isDirty, value);
        }

        /// <summary>
        /// Every tracked setter reaches this only after a real change, so assigning the same value
        /// twice marks nothing.
        /// </summary>
        private void MarkDirty()
        {
            if (!IsLoadingRow)
                IsDirty = true;
        }

        /// <summary>
        /// Not tracked. Zero means the row has not been stored yet, and assigning the server id
        /// after a save must not mark the row dirty.
        /// </summary>
        public int FeeStructureId
        {
            get => _feeStructureId;
            set => SetProperty(ref _feeStructureId, value);
        }

        public string AcademicYear
        {
            get => _academicYear;
            set
            {
                if (SetProperty(ref _academicYear, value))
                    MarkDirty();
            }
        }

        public string Term
        {
            get => _term;
            set
            {
                if (SetProperty(ref _term, value))
                    MarkDirty();
            }
        }

        public string Class
        {
            get => _class;
            set
            {
                if (SetProperty(ref _class, value))
                    MarkDirty();
            }
        }

        public string FeeName
        {
            get => _feeName;
            set
            {
                if (SetProperty(ref _feeName, value))
                    MarkDirty();
            }
        }

        public int FeeTypeId
        {
            get => _feeTypeId;
            set
            {
                if (SetProperty(ref _feeTypeId, value))
                    MarkDirty();
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                if (SetProperty(ref _description, value))
                    MarkDirty();
            }
        }

        public decimal Amount
        {
            get => _amount;
            set
            {
                if (SetProperty(ref _amount, value))
                    MarkDirty();
            }
        }

        public DateTime? DueDate
        {
            get => _dueDate;
            set
            {
                if (SetProperty(ref _dueDate, value))
                    MarkDirty();
            }
        }

        public bool IsOptional
        {
            get => _isOptional;
            set
            {
                if (SetProperty(ref _isOptional, value))
                    MarkDirty();
            }
        }

        public string Status
        {
            get => _status;
            set
            {
                if (SetProperty(ref _status, value))
                    MarkDirty();
            }
        }

        public string Username
        {
            get => _username;
            set => SetProperty(ref _username, value);
        }

        /// <summary>
        /// Audit fields are not tracked, so stamping them does not count as a user edit.
        /// </summary>
        public DateTime ModifiedDate
        {
            get => _modifiedDate;
            set => SetProperty(ref _modifiedDate, value);
        }
        /// <summary>
        /// Defaults to ALL, the same value the loaders use when no section is given.
        /// </summary>
        private string _section = "ALL";

        /// <summary>
        /// Like the other tracked fields, this setter marks the row dirty only when the value
        /// changes and IsLoadingRow is false.
        /// </summary>
        public string Section
        {
            get => _section;
            set
            {
                if (SetProperty(ref _section, value))
                    MarkDirty();
            }
        }
        /// <summary>
        /// Has no field of its own: reading gives ModifiedDate and writing replaces it, so the two
        /// can never differ.
        /// </summary>
        public DateTime CreatedDate
        {
            get => ModifiedDate;
            set => ModifiedDate = value;
        }
    }
}
