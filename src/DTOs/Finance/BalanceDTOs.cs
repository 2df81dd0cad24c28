using System.Collections.Generic;
using System.ComponentModel;

namespace ObvoTix.DTOs.Finance
{
    /// <summary>
    /// A student's unpaid balance from the previous term. IsSelected is the grid tick box and
    /// raises PropertyChanged, so the view model can refresh its selection totals.
    /// </summary>
    public class PreviousTermBalanceClientDto : INotifyPropertyChanged
    {
        private bool _isSelected;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        public string StudentNumber { get; set; } = "";
        public int FromStudentTermId { get; set; }
        public int ToStudentTermId { get; set; }
        public string ClassName { get; set; } = "";
        public string Section { get; set; } = "";
        public string? Stream { get; set; }
        public decimal ExpectedAmount { get; set; }
        public decimal PaidAmount { get; set; }
        public decimal PreviousBalance { get; set; }
        /// <summary>
        /// Seeded by the client from PreviousBalance; the totals sum this value.
        /// </summary>
        public decimal SectionAdjustedBalance { get; set; }
        /// <summary>
        /// Built by the client for the grid tooltip.
        /// </summary>
        public string ApplicableFeesDescription { get; set; } = "";

        public event PropertyChangedEventHandler? PropertyChanged;
    }

    /// <summary>
    /// Request to apply one balance action (carry forward, write off, ...) to a list of students.
    /// </summary>
    public class PreviousTermBalanceActionClientRequestDto
    {
        public string AcademicYear { get; set; } = "";
        public string FromTerm { get; set; } = "";
        public string ToTerm { get; set; } = "";
        public string ActionCode { get; set; } = "";
        public string? Reason { get; set; }
        public string ApprovedBy { get; set; } = "";
        public List<PreviousTermBalanceActionStudentClientDto> Students { get; set; } = new();
    }

    /// <summary>
    /// One student of a balance action request.
    /// </summary>
    public class PreviousTermBalanceActionStudentClientDto
    {
        public string StudentNumber { get; set; } = "";
        public int FromStudentTermId { get; set; }
        public int ToStudentTermId { get; set; }
        public string ClassName { get; set; } = "";
        public string Section { get; set; } = "";
        public string? Stream { get; set; }
        public decimal PreviousBalance { get; set; }
    }

    /// <summary>
    /// Request to post a class's previous-term balances into the new term; a null section means
    /// the whole class.
    /// </summary>
    public class PostPreviousTermBalancesRequestDTO
    {
        public string AcademicYear { get; set; } = "";
        public string FromTerm { get; set; } = "";
        public string ToTerm { get; set; } = "";
        public string Class { get; set; } = "";
        public string? Section { get; set; }
        public string ApprovedBy { get; set; } = "";
    }
}
