/*
 * Runs fee and payment jobs against the shared server for academic year 2030, term one. Each
 * payment test builds its own uniquely named class, adds a tuition fee structure for it and enrols
 * a student. It then finds the student's term id through the fee ledger. PayAsync posts a cash
 * payment and reads the receipt number back from the student's payment list. The latest-payments
 * feed and the receipt lookups are then checked against those numbers.
 */
using ObvoTix.DTOs;
using ObvoTix.DTOs.Finance;
using ObvoTix.Services;
using ObvoTix.Services.Finance;
using Xunit;

namespace ObvoTix.Tests;

/// <summary>
/// Finance dashboard, fee types, fee structures, latest payments and receipts, through
/// FinanceApiClient, FeeService and ReceiptService against the in-process server.
/// </summary>
[Collection(ApiCollection.Name)]
public class FinanceDashboardTests
{
    private const string Year = "2030";
    private const string Term = "TERM ONE";
    private readonly FinanceApiClient _api = FinanceApiClient.CreateDefault();
    private readonly FeeService _fees = new();

    public FinanceDashboardTests(ApiServerFixture server) { }

    /// <summary>
    /// The prefix plus eight upper-cased hex digits of a new GUID.
    /// </summary>
    private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8].ToUpperInvariant();

    /// <summary>Places a new student in the class for the test term and returns the student number.</summary>
    private static async Task<string> EnrolAsync(string className, string section)
    {
        // Only a term row is written for the student, with section and ACTIVE status, in the given
        // class.
        var number = Unique("FD");
        await ApiClientFactory.CreateClient().UpsertStudentTermAsync(new UpsertStudentTermRequestDTO
        {
            StudentNumber = number, AcademicYear = Year, Term = Term, Class = className, Section = section, Status = "ACTIVE"
        });
        return number;
    }

    /// <summary>
    /// Every caller passes section ALL; the due date is set 30 days from today.
    /// </summary>
    private async Task<FeeStructureDTO> AddStructureAsync(string className, string section, decimal amount) =>
        await _api.CreateFeeStructureAsync(new FeeStructureDTO
        {
            AcademicYear = Year, Term = Term, Class = className, Section = section, FeeTypeId = 1, FeeName = "Tuition",
            Amount = amount, DueDate = DateTime.Today.AddDays(30), Status = "ACTIVE", Username = "test"
        });

    /// <summary>
    /// The ledger is filtered to the class and ACTIVE students, and the student must appear in it
    /// exactly once.
    /// </summary>
    private async Task<StudentFeeLedgerDTO> LedgerRowAsync(string className, string studentNumber) =>
        (await _fees.GetStudentFeeLedgerAsync(Year, Term, className, null, null, null, "ACTIVE"))
            .Single(r => r.StudentNumber == studentNumber);

    private async Task<string> PayAsync(int studentTermId, decimal amount)
    {
        var result = await _fees.ProcessPaymentAsync(new PaymentDTO
        {
            StudentTermId = studentTermId, Amount = amount, PaymentMethod = "Cash", AcademicYear = Year, Term = Term, ReceivedBy = "bursar"
        });
        // The server's error message becomes the failure text if the payment is refused.
        Assert.True(result.Success, result.ErrorMessage);
        // The newest payment line of the student carries the receipt number.
        var row = (await _fees.GetStudentFeeLedgerAsync(Year, Term, null, null, null, null, "ACTIVE")).Single(r => r.StudentTermId == studentTermId);
        // The ledger lookup above has no class filter; its only job is to turn the term id back
        // into a student number for this query.
        return (await _fees.GetStudentPaymentsAsync(Year, Term, row.StudentNumber)).Last().ReceiptNumber!;
    }

    [Fact]
    public async Task FeeTypesCanBeAddedEditedAndDeleted()
    {
        var code = Unique("FT");
        var created = await _api.CreateFeeTypeAsync(new FeeTypeDTO { FeeCode = code, FeeName = "Lab " + code, IsActive = true, Username = "test" });
        // A positive id shows the server stored the fee type and returned its key.
        Assert.True(created.FeeTypeId > 0);

        created.FeeName = "Laboratory " + code;
        created.IsActive = false;
        // The same object is sent back with a new name and IsActive set to false.
        await _api.UpdateFeeTypeAsync(created);
        var stored = (await _api.GetFeeTypesAsync()).Single(f => f.FeeCode == code);
        Assert.Equal(("Laboratory " + code, false), (stored.FeeName, stored.IsActive));

        Assert.True(await _api.DeleteFeeTypeAsync(created.FeeTypeId));
        // After deletion the code must no longer be listed.
        Assert.DoesNotContain(await _api.GetFeeTypesAsync(), f => f.FeeCode == code);
    }

    [Fact]
    public async Task FeeStructureSavedTwiceUpdatesTheSameRow()
    {
        var className = Unique("CLASS ");
        var saved = await AddStructureAsync(className, "ALL", 500);
        // A second save with the id the first one returned goes through the client's PUT and
        // updates that row.
        saved.Amount = 650;
        await _api.UpdateFeeStructureAsync(saved.FeeStructureId, saved);

        var rows = (await _api.GetFeeStructuresAsync()).Where(s => s.Class == className).ToList();
        // A single row for the unique class shows the update did not add a second structure.
        Assert.Single(rows);
        Assert.Equal(650, rows[0].Amount);
    }

    [Fact]
    public async Task LatestPaymentsComeNewestFirst()
    {
        var className = Unique("CLASS ");
        await AddStructureAsync(className, "ALL", 1000);
        // The student's term id comes from the fee ledger of a class with a 1000 fee.
        var id = (await LedgerRowAsync(className, await EnrolAsync(className, "DAY"))).StudentTermId;
        var first = await PayAsync(id, 100);
        var second = await PayAsync(id, 200);

        // The feed holds payments from every test, but these two were just posted, so the test
        // expects them at the top, newest first.
        var latest = (await _fees.GetLatestPaymentsAsync(10)).Select(p => p.ReceiptNumber).ToList();
        Assert.Equal(second, latest[0]);
        Assert.Equal(first, latest[1]);
    }

    [Fact]
    public async Task ReceiptIsFoundByNumberAndAsTheStudentsLatest()
    {
        var className = Unique("CLASS ");
        await AddStructureAsync(className, "ALL", 800);
        var number = await EnrolAsync(className, "DAY");
        var id = (await LedgerRowAsync(className, number)).StudentTermId;
        await PayAsync(id, 300);
        var receiptNumber = await PayAsync(id, 200);

        var receipt = await _fees.GetReceiptByNumberAsync(receiptNumber);
        Assert.NotNull(receipt);
        // With a fee of 800, the 300 payment leaves 500, so the 200 payment shows a previous
        // balance of 500 and a new balance of 300.
        Assert.Equal((number, 200m, 500m, 300m), (receipt!.StudentNumber, receipt.AmountPaid, receipt.PreviousBalance, receipt.NewBalance));

        // ReceiptViewerDialog(StudentFeeDTO) loads this one.
        var latest = await new ReceiptService().GetReceiptForStudentAsync(id, Year, Term);
        // The student's latest receipt is the 200 payment, not the 300 one.
        Assert.Equal(receiptNumber, latest!.ReceiptNumber);

        // An unknown number gives no receipt rather than an error.
        Assert.Null(await _fees.GetReceiptByNumberAsync("NO-SUCH-" + Guid.NewGuid()));
    }
}
