// Stand-in for the school API server's finance tables; part of the in-memory store of stubs/SchoolApi.
using System.Security.Cryptography;
using System.Text;

namespace SchoolApi.Data;

/// <summary>Finance tables: fee types, fee structures, payments, discounts, carried balances.</summary>
public sealed partial class SchoolStore
{
    public List<FeeType> FeeTypes { get; } = new();
    public List<FeeStructure> FeeStructures { get; } = new();
    public List<FeePayment> FeePayments { get; } = new();
    /// <summary>Discount per StudentTermId.</summary>
    public Dictionary<int, FeeDiscount> FeeDiscounts { get; } = new();
    /// <summary>Balance brought forward into a term, per target StudentTermId.</summary>
    public Dictionary<int, decimal> CarriedForward { get; } = new();
    public List<BalanceAction> BalanceActions { get; } = new();

    private int _nextFeeTypeId = 1;
    private int _nextFeeStructureId = 1;
    private int _nextTransactionId = 1;

    public int NextFeeTypeId() => _nextFeeTypeId++;
    public int NextFeeStructureId() => _nextFeeStructureId++;
    public int NextTransactionId() => _nextTransactionId++;

    public TermRow? FindTermRow(int studentTermId) => TermRows.FirstOrDefault(r => r.StudentTermId == studentTermId);

    /// <summary>Order of a term name: TERM ONE 1, TERM TWO 2, TERM THREE 3.</summary>
    public static int TermIndex(string? term) => (term ?? "").Trim().ToUpperInvariant() switch
    {
        "TERM ONE" or "TERM 1" => 1,
        "TERM TWO" or "TERM 2" => 2,
        "TERM THREE" or "TERM 3" => 3,
        _ => 0
    };

    /// <summary>Section of a term row, falling back to the master record.</summary>
    public string SectionOf(TermRow row) => row.Section ?? FindStudent(row.StudentNumber)?.DefaultSection ?? FindStudent(row.StudentNumber)?.Section ?? "";

    /// <summary>ACTIVE fee structures of the row's year, term and class for section ALL (or blank) or the row's section.</summary>
    public List<FeeStructure> ChargesFor(string? year, string? term, string? className, string? section) =>
        FeeStructures.Where(f => IsActive(f.Status) && Same(f.AcademicYear, year) && Same(f.Term, term) && Same(f.Class, className))
            .Where(f => string.IsNullOrWhiteSpace(f.Section) || Same(f.Section, "ALL") || string.IsNullOrWhiteSpace(section) || Same(f.Section, section))
            .OrderBy(f => f.FeeStructureId).ToList();

    /// <summary>The fee position of one term row, computed from structures, discount, carried balance and payments.</summary>
    public FeePosition PositionOf(TermRow row)
    {
        var charges = ChargesFor(row.AcademicYear, row.Term, row.Class, SectionOf(row));
        var gross = charges.Sum(c => c.Amount);
        var discount = FeeDiscounts.TryGetValue(row.StudentTermId, out var d) ? d.Amount : 0m;
        var carried = CarriedForward.TryGetValue(row.StudentTermId, out var carriedIn) ? carriedIn : 0m;
        var paid = FeePayments.Where(p => p.StudentTermId == row.StudentTermId).Sum(p => p.Amount);
        var expected = gross - discount + carried;
        var outstanding = expected - paid;
        string status;
        if (outstanding <= 0) status = "PAID";
        else if (charges.Any(ch => ch.DueDate.HasValue && ch.DueDate.Value.Date < DateTime.Today)) status = "OVERDUE";
        else status = paid > 0 ? "PARTIAL" : "UNPAID";
        return new FeePosition(charges, gross, discount, carried, expected, paid, outstanding, status);
    }

    /// <summary>Stores a payment against a term row with a new receipt number and the balances before and after.</summary>
    public FeePayment AddPayment(TermRow row, decimal amount, DateTime? paymentDate, string? method, string? reference, string? notes, string? receivedBy)
    {
        var before = PositionOf(row).Outstanding;
        var id = NextTransactionId();
        var receipt = $"RCT-{DateTime.Now:yyyy}-{id:D6}";
        var payment = new FeePayment
        {
            TransactionId = id,
            ReceiptNumber = receipt,
            StudentTermId = row.StudentTermId,
            StudentNumber = row.StudentNumber,
            AcademicYear = row.AcademicYear,
            Term = row.Term,
            Amount = amount,
            PaymentDate = paymentDate is { } pd && pd != default ? pd : DateTime.Now,
            PaymentMethod = method,
            ReferenceNumber = reference,
            Notes = notes,
            ReceivedBy = receivedBy,
            CreatedAt = DateTime.Now,
            PreviousBalance = before,
            NewBalance = before - amount,
            VerificationCode = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes($"{receipt}|{row.StudentNumber}|{amount}")))[..10]
        };
        FeePayments.Add(payment);
        return payment;
    }
}

public sealed record FeePosition(List<FeeStructure> Charges, decimal Gross, decimal Discount, decimal Carried,
    decimal Expected, decimal Paid, decimal Outstanding, string Status);

public sealed class FeeType
{
    public int FeeTypeId { get; set; }
    public string? FeeCode { get; set; }
    public string? FeeName { get; set; }
    public string? Description { get; set; }
    public bool IsOptional { get; set; }
    public bool IsActive { get; set; }
    public DateTime ModifiedDate { get; set; }
    public string? Username { get; set; }
}

public sealed class FeeStructure
{
    public int FeeStructureId { get; set; }
    public string? AcademicYear { get; set; }
    public string? Term { get; set; }
    public string? Class { get; set; }
    public string? Section { get; set; }
    public int FeeTypeId { get; set; }
    public string? FeeName { get; set; }
    public string? Description { get; set; }
    public decimal Amount { get; set; }
    public DateTime? DueDate { get; set; }
    public bool IsOptional { get; set; }
    public string? Status { get; set; }
    public string? Username { get; set; }
    public DateTime ModifiedDate { get; set; }
}

public sealed class FeePayment
{
    public int TransactionId { get; set; }
    public string ReceiptNumber { get; set; } = "";
    public int StudentTermId { get; set; }
    public string StudentNumber { get; set; } = "";
    public string? AcademicYear { get; set; }
    public string? Term { get; set; }
    public decimal Amount { get; set; }
    public DateTime PaymentDate { get; set; }
    public string? PaymentMethod { get; set; }
    public string? ReferenceNumber { get; set; }
    public string? Notes { get; set; }
    public string? ReceivedBy { get; set; }
    public DateTime CreatedAt { get; set; }
    public decimal PreviousBalance { get; set; }
    public decimal NewBalance { get; set; }
    public string VerificationCode { get; set; } = "";
}

public sealed class FeeDiscount
{
    public decimal Amount { get; set; }
    public string? Reason { get; set; }
    public string? Username { get; set; }
    public DateTime ModifiedDate { get; set; }
}

/// <summary>A decision about a student's balance when moving from one term to the next.</summary>
public sealed class BalanceAction
{
    public string? AcademicYear { get; set; }
    public string? FromTerm { get; set; }
    public string? ToTerm { get; set; }
    public string StudentNumber { get; set; } = "";
    public int FromStudentTermId { get; set; }
    public int ToStudentTermId { get; set; }
    public string ActionCode { get; set; } = "";
    public string? Reason { get; set; }
    public string? ApprovedBy { get; set; }
    public decimal PreviousBalance { get; set; }
    public DateTime ActionDate { get; set; }
}
