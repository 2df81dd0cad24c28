/*
 * Holds one editable fee type row and tracks whether user edits have changed it since it was
 * loaded or saved. The editable setters call MarkDirty only when SetProperty reports a change.
 * MarkDirty does nothing while IsLoadingRow is true, so code copying stored values into the row
 * does not flag it.
 */
using System;


namespace ObvoTix.ViewModels.Finance
{
    public class FeeTypeRecordViewModel : Assessment.BaseViewModel
    {
        private string _feeCode = "";
        private string _feeName = "";
        private string _description = "";
        private bool _isActive = true;
        private DateTime _modifiedDate = DateTime.Now;
        private string _username = "";

        /// <summary>
        /// The owner sets IsLoadingRow to true before bulk-copying stored values and back to false
        /// afterward. After a save the owner clears IsDirty itself.
        /// </summary>
        private bool _isLoadingRow;
        private bool _isDirty;

        private int _feeTypeId;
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
        /// Example: with IsLoadingRow false, changing FeeCode from "A" to "B" sets IsDirty. If
        /// SetProperty reports no change, IsDirty is left as it was.
        /// </summary>
        private void MarkDirty()
        {
            if (!IsLoadingRow)
                IsDirty = true;
        }

        /// <summary>
        /// The id, ModifiedDate and Username setters never call MarkDirty, so changing only these
        /// does not mark the row for saving.
        /// </summary>
        public int FeeTypeId
        {
            get => _feeTypeId;
            set => SetProperty(ref _feeTypeId, value);
        }

        public string FeeCode
        {
            get => _feeCode;
            set
            {
                if (SetProperty(ref _feeCode, value))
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

        public string Description
        {
            get => _description;
            set
            {
                if (SetProperty(ref _description, value))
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

        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (SetProperty(ref _isActive, value))
                    MarkDirty();
            }
        }

        public DateTime ModifiedDate
        {
            get => _modifiedDate;
            set => SetProperty(ref _modifiedDate, value);
        }

        public string Username
        {
            get => _username;
            set => SetProperty(ref _username, value);
        }


    }
}
