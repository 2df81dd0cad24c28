/*
 * Integration tests that run fee workflows against the live finance and student services:
 * section-based charges, payments and receipts, bulk import, discounts, SMS reminder gating, and
 * carrying a term balance forward. Each test makes a fresh class code and enrols students into it
 * for one fixed academic year. It then adds fee structures and reads the ledger back through
 * FeeService, checking the computed totals. The helpers must run in order (enrol, then charge,
 * then RowAsync), because the ledger row supplies the StudentTermId that payments and discounts
 * need.
 */
using ObvoTix.DTOs;
using ObvoTix.DTOs.Finance;
using ObvoTix.Models;
using ObvoTix.Services;
using ObvoTix.Services.Finance;
using ObvoTix.ViewModels.Finance;
using Xunit;

namespace ObvoTix.Tests;

/// <summary>
/// Fees management (Payments window): ledger, charges, payments and receipts, bulk import,
/// discounts and carried balances, through FeeService, ReceiptService and FinanceApiClient.
/// </summary>
[Collection(ApiCollection.Name)]
public class FeesManagementTests
{
    /// <summary>
    /// Every enrolment, charge and ledger query uses this one year; unique class codes, not years,
    /// keep the tests apart.
    /// </summary>
    private const string Year = "2031";
    /// <summary>
    /// xUnit builds a new class instance for each test, so each test gets its own FeeService and
    /// finance client.
    /// </summary>
    private readonly FeeService _fees = new();
    private readonly FinanceApiClient _api = FinanceApiClient.CreateDefault();

    /// <summary>
    /// "FM" plus the first 8 hex digits of a new GUID in upper case, so a ledger query for the
    /// class sees only the students this test enrolled.
    /// </summary>
    private static string NewClass() => "FM" + Guid.NewGuid().ToString("N")[..8].ToUpperInvariant();

    /// <summary>
    /// Creates a master student record, then one ACTIVE term record per listed term in Year, all in
    /// the same class and section, and returns the generated student number.
    /// </summary>
    private static async Task<string> EnrolAsync(string cls, string section, params string[] terms)
    {
        // Ten GUID hex digits make a clash across runs unlikely; the last four also give each
        // student a distinct surname.
        var number = "FM" + Guid.NewGuid().ToString("N")[..10].ToUpperInvariant();
        var students = StudentsApiClient.CreateDefault();
        await students.UpsertMasterStudentAsync(new StudentUpsertDto
        {
            StudentNumber = number, FirstName = "Ann", LastName = "Fee" + number[^4..], DefaultClass = cls,
            DefaultSection = section, PaymentCode = "FULL", Status = "ACTIVE"
        });
        // Each term needs its own term record, which is why the carry-forward test enrols into
        // both TERM ONE and TERM TWO.
        foreach (var term in terms)
            await students.UpsertStudentTermAsync(new UpsertStudentTermRequestDTO
            {
                StudentNumber = number, AcademicYear = Year, Term = term, Class = cls, Section = section, Status = "ACTIVE"
            });
        return number;
    }

    /// <summary>
    /// Section "ALL" charges every student in the class, while a named section such as BOARDING
    /// charges only students in that section.
    /// </summary>
    private Task ChargeAsync(string cls, string term, string section, string feeName, decimal amount) =>
        _api.CreateFeeStructureAsync(new FeeStructureDTO
        {
            AcademicYear = Year, Term = term, Class = cls, Section = section, FeeName = feeName, Amount = amount, Status = "ACTIVE"
        });

    /// <summary>
    /// Single throws if the student is missing or listed twice, so every use also checks that there
    /// is exactly one ledger row per student.
    /// </summary>
    private async Task<StudentFeeLedgerDTO> RowAsync(string cls, string number, string term = "TERM ONE") =>
        (await _fees.GetStudentFeeLedgerAsync(Year, term, cls)).Single(r => r.StudentNumber == number);

    [Fact]
    public async Task LedgerListsTheClassAndChargesFollowEachStudentsSection()
    {
        var cls = NewClass();
        var day = await EnrolAsync(cls, "DAY", "TERM ONE");
        var boarder = await EnrolAsync(cls, "BOARDING", "TERM ONE");
        // The day student owes only Tuition (300,000); the boarder owes 300,000 + 200,000 =
        // 500,000.
        await ChargeAsync(cls, "TERM ONE", "ALL", "Tuition", 300_000m);
        await ChargeAsync(cls, "TERM ONE", "BOARDING", "Boarding", 200_000m);

        var ledger = await _fees.GetStudentFeeLedgerAsync(Year, "TERM ONE", cls);
        Assert.Equal(2, ledger.Count);
        var dayRow = ledger.Single(r => r.StudentNumber == day);
        var boarderRow = ledger.Single(r => r.StudentNumber == boarder);
        // Nothing is paid yet, so the status is UNPAID and the expected total is the Tuition
        // alone.
        Assert.Equal((300_000m, "UNPAID"), (dayRow.TotalExpected, dayRow.PaymentStatus));
        Assert.Equal(500_000m, boarderRow.OutstandingBalance);

        // The per-student charges query the page runs for each row.
        var dayCharges = await _fees.GetStudentFeeChargesAsync(Year, "TERM ONE", cls, dayRow.Section, dayRow.StudentTermId);
        var boarderCharges = await _fees.GetStudentFeeChargesAsync(Year, "TERM ONE", cls, boarderRow.Section, boarderRow.StudentTermId);
        // The day row's charges exclude the BOARDING fee, which is filtered by the row's own
        // section.
        Assert.Equal(new[] { "Tuition" }, dayCharges.Select(c => c.FeeName));
        Assert.Equal(500_000m, boarderCharges.Sum(c => c.Amount));
    }

    [Fact]
    public async Task PaymentLowersTheOutstandingBalanceAndYieldsAReceipt()
    {
        var cls = NewClass();
        var number = await EnrolAsync(cls, "DAY", "TERM ONE");
        await ChargeAsync(cls, "TERM ONE", "ALL", "Tuition", 400_000m);
        var row = await RowAsync(cls, number);

        // 400,000 expected minus 150,000 paid leaves 250,000, which puts the status at PARTIAL.
        var result = await _fees.ProcessPaymentAsync(new PaymentDTO
        {
            StudentTermId = row.StudentTermId, Amount = 150_000m, PaymentMethod = "Cash", ReferenceNumber = "REF1",
            AcademicYear = Year, Term = "TERM ONE", ReceivedBy = "clerk"
        });
        // ErrorMessage is only the assertion's failure text, shown when Success is false.
        Assert.True(result.Success, result.ErrorMessage);

        var after = await RowAsync(cls, number);
        Assert.Equal((150_000m, 250_000m, "PARTIAL"), (after.TotalPaid, after.OutstandingBalance, after.PaymentStatus));

        var receipt = await new ReceiptService().GetReceiptForStudentAsync(row.StudentTermId, Year, "TERM ONE");
        Assert.NotNull(receipt);
        // PreviousBalance is the amount owed before this payment (400,000); NewBalance is the
        // amount owed after it (250,000).
        Assert.Equal((150_000m, 400_000m, 250_000m, number), (receipt!.AmountPaid, receipt.PreviousBalance, receipt.NewBalance, receipt.StudentNumber));
        var lines = await _fees.GetStudentPaymentsAsync(Year, "TERM ONE", number);
        // Assert.Single checks that there is exactly one payment line and returns it for the
        // receipt-number comparison.
        Assert.Equal(receipt.ReceiptNumber, Assert.Single(lines).ReceiptNumber);
    }

    [Fact]
    public async Task BulkImportRecordsEachPaymentByStudentNumber()
    {
        var cls = NewClass();
        var number = await EnrolAsync(cls, "DAY", "TERM ONE");
        await ChargeAsync(cls, "TERM ONE", "ALL", "Tuition", 300_000m);

        // Two imports matched by student number must add up to 100,000 + 50,000 = 150,000 paid.
        foreach (var amount in new[] { 100_000m, 50_000m })
        {
            var result = await _fees.ProcessBulkPaymentAsync(new PaymentImportDTO
            {
                StudentNumber = number, Amount = amount, PaymentDate = DateTime.Now, PaymentMethod = "Cash", Reference = "IMPORT_T"
            });
            Assert.True(result.Success, result.ErrorMessage);
        }
        // An unknown student number must fail instead of recording a payment; the class suffix
        // keeps that number unique.
        var unknown = await _fees.ProcessBulkPaymentAsync(new PaymentImportDTO { StudentNumber = "NO-SUCH-" + cls, Amount = 1m, PaymentMethod = "Cash" });
        Assert.False(unknown.Success);

        Assert.Equal(150_000m, (await RowAsync(cls, number)).TotalPaid);
    }

    [Fact]
    public async Task DiscountChangesTheExpectedFee()
    {
        var cls = NewClass();
        var number = await EnrolAsync(cls, "DAY", "TERM ONE");
        await ChargeAsync(cls, "TERM ONE", "ALL", "Tuition", 300_000m);
        var row = await RowAsync(cls, number);

        // A 40,000 discount on 300,000 of charges should leave an expected fee of 260,000.
        Assert.True(await _fees.SaveStudentFeeDiscountAsync(new StudentFeeDiscountRequestDTO
        {
            StudentTermId = row.StudentTermId, StudentNumber = number, AcademicYear = Year, Term = "TERM ONE", Class = cls,
            Section = row.Section, Amount = 40_000m, Reason = "Sibling", Username = "clerk"
        }));

        var after = await RowAsync(cls, number);
        Assert.Equal((260_000m, 40_000m), (after.TotalExpected, after.DiscountAmount));
        // Both optional filters are passed as null; the class has one student, so Single holds.
        var discounts = (await _fees.GetStudentDiscountLedgerAsync(Year, "TERM ONE", cls, null, null))!.Single();
        Assert.Equal((300_000m, 40_000m, 260_000m, "Sibling"), (discounts.AllocatedFee, discounts.DiscountAmount, discounts.ExpectedFee, discounts.Reason));

        // An inline grid edit the server refuses (no such term record) is reported, not passed over.
        var discountsPage = new StudentDiscountViewModel { SelectedYear = Year, SelectedTerm = "TERM ONE", SelectedClass = cls };
        await discountsPage.UpdateDiscountAsync(new StudentFeeLedgerDTO { StudentNumber = "NO-SUCH-" + number, DiscountAmount = 10_000m });
        Assert.Equal("Failed to save discount.", discountsPage.StatusMessage);
    }

    [Fact]
    public async Task FeeRemindersAreSentOnlyWhileRemindersAreSwitchedOn()
    {
        // The SMS service is reached through a static Instance, so the settings changed here stay
        // in place after the test.
        var sms = SmsService.Instance;
        sms.Settings.IsSmsEnabled = true;
        sms.Settings.FeeReminderEnabled = false;
        var reminder = new FeeSmsInfo { StudentName = "Ann Fee", ParentPhone = "0772000000", FeeName = "Tuition", Balance = 50_000m };

        // With fee reminders off, the batch is refused: Success is false and no message counts as
        // sent.
        var refused = await sms.SendBatchFeeRemindersAsync(new[] { reminder });
        Assert.Equal((false, 0), (refused.Success, refused.SuccessfulMessages));

        sms.Settings.FeeReminderEnabled = true;
        var sent = await sms.SendBatchFeeRemindersAsync(new[] { reminder });
        // Only the message count is checked, not delivery, so the outcome does not depend on the
        // SMS gateway accepting the message.
        Assert.Equal(1, sent.TotalMessages);
    }

    [Fact]
    public async Task PreviousTermBalancesAreListedAndCarriedIntoTheNextTermsLedger()
    {
        var cls = NewClass();
        var carried = await EnrolAsync(cls, "DAY", "TERM ONE", "TERM TWO");
        var writtenOff = await EnrolAsync(cls, "DAY", "TERM ONE", "TERM TWO");
        var unticked = await EnrolAsync(cls, "DAY", "TERM ONE", "TERM TWO");
        await ChargeAsync(cls, "TERM ONE", "ALL", "Tuition", 400_000m);
        // Only the carried student pays: 400,000 − 100,000 leaves 300,000, while the other two
        // still owe 400,000 each.
        await _fees.ProcessPaymentAsync(new PaymentDTO { StudentTermId = (await RowAsync(cls, carried)).StudentTermId, Amount = 100_000m, PaymentMethod = "Cash" });

        // Lists each ACTIVE student's TERM ONE balance with the TERM TWO record it would move
        // into; the last filter is passed empty.
        var balances = await _api.GetPreviousTermBalancesAsync(Year, "TERM ONE", "TERM TWO", cls, "ACTIVE", "");
        var first = balances.Single(b => b.StudentNumber == carried);
        Assert.Equal(300_000m, first.PreviousBalance);
        // The target id must be the student's own TERM TWO record, as the TERM TWO ledger row
        // reports it.
        Assert.Equal((await RowAsync(cls, carried, "TERM TWO")).StudentTermId, first.ToStudentTermId);

        // Records one action for a single student, copying that student's term ids, section and
        // balance from the listing.
        Task Act(string actionCode, string number)
        {
            var balance = balances.Single(b => b.StudentNumber == number);
            return _api.SavePreviousTermBalanceActionAsync(new PreviousTermBalanceActionClientRequestDto
            {
                AcademicYear = Year, FromTerm = "TERM ONE", ToTerm = "TERM TWO", ActionCode = actionCode, Reason = "Hardship", ApprovedBy = "bursar",
                Students = { new PreviousTermBalanceActionStudentClientDto { StudentNumber = balance.StudentNumber, FromStudentTermId = balance.FromStudentTermId, ToStudentTermId = balance.ToStudentTermId, ClassName = cls, Section = balance.Section, PreviousBalance = balance.PreviousBalance } }
            });
        }
        // The same post request is sent twice, once before the actions are recorded and once
        // after.
        var post = new PostPreviousTermBalancesRequestDTO { AcademicYear = Year, FromTerm = "TERM ONE", ToTerm = "TERM TWO", Class = cls, ApprovedBy = "bursar" };

        // With no action every balance is posted; a later write-off, and "carry selected only"
        // for one student, hold the other two and take back what they were posted.
        Assert.True(await _fees.PostPreviousTermBalancesToNewTermAsync(post));
        // After the first post every row carries a non-zero amount, including the two students who
        // are later held back.
        Assert.All(await _fees.GetStudentFeeLedgerAsync(Year, "TERM TWO", cls), r => Assert.NotEqual(0m, r.CarriedForwardAmount));
        await Act("WRITTEN_OFF", writtenOff);
        await Act("CARRY_FORWARD_SELECTED", carried);
        Assert.True(await _fees.PostPreviousTermBalancesToNewTermAsync(post));

        var termTwo = await _fees.GetStudentFeeLedgerAsync(Year, "TERM TWO", cls);
        // No TERM TWO charges exist, so the 300,000 carried in is the carried student's whole
        // outstanding balance.
        Assert.Equal(300_000m, termTwo.Single(r => r.StudentNumber == carried).CarriedForwardAmount);
        Assert.Equal(300_000m, termTwo.Single(r => r.StudentNumber == carried).OutstandingBalance);
        // The second post takes back the amounts first posted to the written-off and unticked
        // students.
        Assert.Equal(0m, termTwo.Single(r => r.StudentNumber == writtenOff).CarriedForwardAmount);
        Assert.Equal(0m, termTwo.Single(r => r.StudentNumber == unticked).CarriedForwardAmount);
    }

    [Fact]
    public async Task IndividualLedgerPrintIsBuiltFromChargesAndPayments()
    {
        var cls = NewClass();
        var number = await EnrolAsync(cls, "BOARDING", "TERM ONE");
        await ChargeAsync(cls, "TERM ONE", "ALL", "Tuition", 300_000m);
        await ChargeAsync(cls, "TERM ONE", "BOARDING", "Boarding", 200_000m);
        var row = await RowAsync(cls, number);
        // A 120,000 bank payment against 500,000 expected, so 380,000 should remain.
        await _fees.ProcessPaymentAsync(new PaymentDTO { StudentTermId = row.StudentTermId, Amount = 120_000m, PaymentMethod = "Bank" });

        // Charges and payments as the page loads them: per-student charges, payments on selection.
        row = await RowAsync(cls, number);
        // The row is re-read after the payment, so the print totals reflect the payment.
        row.Charges = new(await _fees.GetStudentFeeChargesAsync(Year, "TERM ONE", cls, row.Section, row.StudentTermId));
        row.Payments = new(await _fees.GetStudentPaymentsAsync(Year, "TERM ONE", number));

        // Only year and term are set on the view model; the student and the amounts come from the
        // row passed in.
        var vm = new FeesManagementViewModel { SelectedYear = Year, SelectedTerm = "TERM ONE" };
        var dto = vm.BuildLedgerPrintDto(row);

        Assert.Equal((number, 500_000m, 120_000m, 380_000m, "PARTIAL"), (dto.StudentNumber, dto.TotalExpected, dto.TotalPaid, dto.OutstandingBalance, dto.Status));
        // Charges stay in the order they were loaded: Tuition, then Boarding.
        Assert.Equal(new[] { "Tuition", "Boarding" }, dto.Charges.Select(c => c.FeeName));
        var payment = Assert.Single(dto.Payments);
        // The printed payment keeps the method and the receipt number of the first payment loaded
        // onto the row.
        Assert.Equal((120_000m, "Bank", row.Payments[0].ReceiptNumber), (payment.Amount, payment.PaymentMethod, payment.ReceiptNumber));
    }
}
