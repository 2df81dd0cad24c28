/*
 * Writes each PDF report to a temporary file through its generator, runs pdftotext in layout mode
 * on it, and checks the text and the page count. No server is needed: rows are built in memory,
 * with GUID-based student numbers so each can be found in the output. Render deletes the temp file
 * whether generation, extraction or the exit-code check fails. Many checks put \s+ between a label
 * and its value because layout mode pads columns with spaces.
 */
using System.Diagnostics;
using ObvoTix.DTOs.Assessment;
using ObvoTix.DTOs.Finance;
using ObvoTix.Helpers;
using ObvoTix.Models.Attendance;
using ObvoTix.Models.Reports;
using ObvoTix.Services.Attendance.PdfReports;
using ObvoTix.Services.Finance.PdfReports;
using Xunit;

namespace ObvoTix.Tests;

/// <summary>
/// Each PDF job through the service its page calls, read back with pdftotext.
/// </summary>
public class PdfReportTests
{
    /// <summary>Writes a PDF through <paramref name="write"/> and returns its text and page count.</summary>
    private static (string Text, int Pages) Render(Action<string> write)
    {
        // A GUID in the file name keeps concurrent runs from writing the same file.
        var path = Path.Combine(Path.GetTempPath(), $"obvotix-{Guid.NewGuid():N}.pdf");
        try
        {
            // The generator receives the path and must write the whole PDF before extraction
            // starts.
            write(path);
            // -layout keeps each table row on one text line, and the trailing "-" sends the text
            // to standard output.
            var psi = new ProcessStartInfo("pdftotext", $"-layout \"{path}\" -") { RedirectStandardOutput = true };
            using var p = Process.Start(psi)!;
            // Output is read to the end before WaitForExit, so a large document cannot fill the
            // pipe and stall the process.
            var text = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            // A nonzero exit code, for example from an unreadable PDF, fails the test before any
            // text check.
            Assert.Equal(0, p.ExitCode);
            // pdftotext ends every page with a form feed.
            return (text, text.Count(c => c == '\f'));
        }
        finally
        {
            File.Delete(path);
        }
    }

    /// <summary>
    /// S plus eight upper-cased hex digits, unique enough to find each row in the text.
    /// </summary>
    private static string Uid() => "S" + Guid.NewGuid().ToString("N")[..8].ToUpperInvariant();

    [Fact]
    public void GridExportPrintsHeadersAndEveryRow()
    {
        var rows = Enumerable.Range(1, 3).Select(i => new List<string> { Uid(), $"Pupil{i}", "S.1" }).ToList();

        var (text, pages) = Render(f => PdfGridHelper.ExportRows(f, "Students Basic Information", new() { "Student Number", "First Name", "Class" }, rows));

        // The title is expected in upper case, though it is passed in mixed case.
        Assert.Contains("STUDENTS BASIC INFORMATION", text);
        Assert.Contains("Student Number", text);
        Assert.All(rows, r => Assert.Contains(r[0], text));
        // The footer count matches the three rows passed.
        Assert.Contains("Records: 3", text);
        Assert.Equal(1, pages);
    }

    [Fact]
    public void OptionalSubjectsListRunsOntoASecondPage()
    {
        // Sixty students are more than fit on one page, so the report is expected to run onto a
        // second.
        var students = Enumerable.Range(1, 60).Select(i => new StudentEnrollmentDTO
        {
            RowNum = i, StudentNumber = Uid(), FirstName = $"First{i}", LastName = $"Last{i}",
            CompulsorySubjects = "ENG,MTC", SelectedOptionalSubjects = "ART,MUS", OptionalCount = 2
        }).ToList();

        var (text, pages) = Render(f => PdfGridHelper.ExportOptionalSubjects(students, f, "2025", "TERM 1", "S.3"));

        Assert.Contains("OPTIONAL SUBJECTS REPORT", text);
        Assert.Contains("2025 TERM 1 - S.3", text);
        // The name is printed last name first.
        Assert.Contains("Last60 First60", text);
        // The stored "ART,MUS" is printed with a space after the comma.
        Assert.Contains("ART, MUS", text);
        Assert.Contains("Records: 60", text);
        Assert.Equal(2, pages);
        Assert.Contains("Page 2 of 2", text);
    }

    [Fact]
    public void DailyRegisterListsTheSessionMarks()
    {
        var rows = new List<AttendanceRegisterRow>
        {
            new() { StudentNumber = Uid(), FirstName = "Jane", LastName = "Akello", Morning = "P" },
            new() { StudentNumber = Uid(), FirstName = "Tom", LastName = "Okello", Morning = "A" },
        };

        // Only the Morning column is filled, and the session passed is MORNING, number 1.
        var (text, pages) = Render(f => DailyAttendanceRegisterPdfService.Generate(f, rows, "Test School", "2025", "TERM 1", "P.5", "", new DateTime(2025, 3, 4), "MORNING", 1));

        Assert.Contains("DAILY ATTENDANCE REGISTER", text);
        // The name is printed upper-cased, last name first, followed by the Morning mark.
        Assert.Matches(@"AKELLO JANE\s+P", text);
        Assert.Matches(@"OKELLO TOM\s+A", text);
        Assert.Equal(1, pages);
    }

    [Fact]
    public void WeeklyRegisterCountsEachDay()
    {
        // 3 March 2025 is a Monday, the week start passed to the generator.
        var monday = new DateTime(2025, 3, 3);
        var rows = new[] { ("Akello", "P"), ("Okello", "P"), ("Mugisha", "A") }.Select(x =>
        {
            var r = new WeeklyAttendanceRow { StudentNumber = Uid(), FirstName = "Kid", LastName = x.Item1 };
            // The indexer sets each student's Monday mark for session 1.
            r[monday, 1] = x.Item2;
            return r;
        }).ToList();

        var (text, pages) = Render(f => WeeklyAttendanceRegisterPdfService.Generate(f, rows, "Test School", "2025", "TERM 1", "P.5", "", monday, "MORNING"));

        Assert.Contains("WEEKLY ATTENDANCE REGISTER", text);
        Assert.Contains("MUGISHA KID", text);
        // Two P and one A on Monday give present 2, absent 1 and total 3.
        Assert.Matches(@"PRESENT\s+2\s", text);
        Assert.Matches(@"ABSENT\s+1\s", text);
        Assert.Matches(@"TOTAL\s+3\s", text);
        // Present over total is 2 of 3, printed as 66.7%.
        Assert.Contains("66.7%", text);
        Assert.Equal(1, pages);
    }

    [Fact]
    public void MonthlyRegisterTotalsPresentAbsentAndPercentage()
    {
        var number = Uid();
        // Marks fall on 3 to 6 and 8 March: three P, one A and one W.
        var marks = new[] { (3, "P"), (4, "P"), (5, "P"), (6, "A"), (8, "W") }.Select(x => new MonthlyAttendanceReportItem
        {
            StudentNumber = number, FirstName = "Jane", LastName = "Akello",
            AttendanceDate = new DateTime(2025, 3, x.Item1), AttendanceStatus = x.Item2
        }).ToList();

        var (text, pages) = Render(f => MonthlyAttendanceRegisterPdfService.Generate(f, marks, "Test School", "2025", "TERM 1", "P.5", "", new DateTime(2025, 3, 1), "ALL SESSIONS"));

        Assert.Contains("MONTHLY ATTENDANCE REGISTER", text);
        Assert.Contains("March 2025", text);
        Assert.Contains("AKELLO JANE", text);
        // Present 3 and absent 1 give 75 percent, so the W mark is counted neither as present nor
        // as absent.
        Assert.Matches(@"\b3\s+1\s+75\b", text);
        Assert.Equal(1, pages);
    }

    /// <summary>
    /// Formats with group separators and no decimals; 500000 becomes 500,000 where the culture
    /// groups with commas.
    /// </summary>
    private static string Money(decimal v) => v.ToString("#,##0");

    [Fact]
    public void ChargesLedgerTotalsEachStudentAndTheClass()
    {
        // Akello has tuition 450,000 plus uniform 50,000 (500,000). Okello's zero uniform charge
        // is dropped by the Where, leaving tuition only.
        var students = new[] { ("Akello Jane", 450000m, 50000m), ("Okello Tom", 450000m, 0m) }.Select((x, i) => new StudentGroupedChargesPrintDTO
        {
            RowNum = i + 1, StudentNumber = Uid(), StudentName = x.Item1, ClassName = "P.5", Section = "DAY", PaymentCode = "PC" + i,
            TotalExpected = x.Item2 + x.Item3,
            Charges = new[] { ("TUITION", x.Item2), ("UNIFORM", x.Item3) }.Where(c => c.Item2 > 0)
                .Select(c => new StudentFeeChargePrintDTO { FeeName = c.Item1, Description = c.Item1 + " fee", Amount = c.Item2 }).ToList()
        }).ToList();

        var (text, pages) = Render(f => ChargesLedgerPdfService.GenerateGrouped(f, students, "2025", "TERM 1", "P.5", "DAY"));

        Assert.Contains("SCHOOL FEES CHARGES", text);
        Assert.Contains("Akello Jane", text);
        Assert.Contains("Okello Tom", text);
        // Akello's student total is 500,000.
        Assert.Matches($@"STUDENT TOTAL\s+{Money(500000)}", text);
        // 500,000 + 450,000 gives the class total of 950,000.
        Assert.Contains(Money(950000), text);   // total charges of the class
        Assert.Equal(1, pages);
    }

    [Fact]
    public void IndividualLedgerShowsChargesPaymentsAndBalance()
    {
        // Forty payments of 8,000 make the 320,000 total paid, and 500,000 minus that leaves the
        // 180,000 balance.
        var dto = new IndividualStudentLedgerPrintDTO
        {
            AcademicYear = "2025", Term = "TERM 1", ClassName = "P.5", Section = "DAY", PaymentCode = "PC77",
            StudentNumber = Uid(), StudentName = "Akello Jane", TotalExpected = 500000, TotalPaid = 320000,
            OutstandingBalance = 180000, Status = "partial", GeneratedBy = "bursar",
            Charges = new() { new() { FeeName = "TUITION", Description = "Term tuition", Amount = 450000 }, new() { FeeName = "UNIFORM", Amount = 50000 } },
            Payments = Enumerable.Range(1, 40).Select(i => new StudentLedgerPaymentPrintDTO
            {
                ReceiptNumber = $"RCP{i:000}", PaymentDate = new DateTime(2025, 2, 1).AddDays(i), Description = "Payment - TERM 1", PaymentMethod = "Cash", Amount = 8000
            }).ToList()
        };

        var (text, pages) = Render(f => IndividualStudentLedgerPdfService.Generate(f, dto));

        Assert.Contains("STUDENT FEES LEDGER", text);
        Assert.Contains("Akello Jane", text);
        // The lower-case status is printed in upper case.
        Assert.Contains("PARTIAL", text);
        Assert.Matches($@"TOTAL CHARGES\s+{Money(500000)}", text);
        Assert.Matches($@"TOTAL PAID\s+{Money(320000)}", text);
        Assert.Matches($@"BALANCE DUE\s+{Money(180000)}", text);
        // RCP040 is the last payment, so finding it shows the list is not cut off at the page
        // break.
        Assert.Contains("RCP040", text);
        // Forty payment lines push the ledger onto a second page.
        Assert.Equal(2, pages);
    }

    /// <summary>
    /// Row i has paid i × 1,000 of a 500,000 charge, so row 1 owes 499,000.
    /// </summary>
    private static List<StudentFeeLedgerDTO> Ledger(int count) => Enumerable.Range(1, count).Select(i => new StudentFeeLedgerDTO
    {
        RowNum = i, StudentNumber = Uid(), StudentName = $"Pupil{i:00} Test", ClassName = "P.5", Section = "DAY", PaymentCode = $"PC{i}",
        TotalExpected = 500000, TotalPaid = i * 1000, OutstandingBalance = 500000 - i * 1000, PaymentStatus = "partial"
    }).ToList();

    [Fact]
    public void PaymentsLedgerTotalsTheClassAcrossPages()
    {
        // Forty-five rows fill more than one page. The totals are 22,500,000 expected, 1,035,000
        // paid (1,000 × the sum of 1 to 45) and 21,465,000 outstanding.
        var rows = Ledger(45);

        var (text, pages) = Render(f => PaymentsLedgerPdfService.Generate(f, rows, "2025", "TERM 1", "P.5", "DAY"));

        Assert.Contains("SCHOOL FEES PAYMENTS", text);
        Assert.Contains("Pupil01 Test", text);
        Assert.Contains("Pupil45 Test", text);
        Assert.Contains(Money(45 * 500000), text);                 // total expected
        Assert.Contains(Money(rows.Sum(r => r.TotalPaid)), text);  // total paid
        Assert.Contains(Money(rows.Sum(r => r.OutstandingBalance)), text);
        Assert.Equal(2, pages);
    }

    [Fact]
    public void FeesReportShowsThePageTotalsAndSumsTheRows()
    {
        var rows = Ledger(3);

        // The totals are passed in, not computed: 1,500,000 expected, 6,000 paid (1,000 + 2,000 +
        // 3,000), 1,494,000 balance and 250,000 overdue.
        var (text, pages) = Render(f => PdfGridHelper.ExportFeesReport(rows, f, "2025", "TERM 1", "P.5", 1500000, 6000, 1494000, 250000));

        Assert.Contains("FEE COLLECTION REPORT", text);
        Assert.Contains("Pupil03 Test", text);
        Assert.Contains("PARTIAL", text);
        Assert.Contains(Money(250000), text);   // overdue, as the page passes it
        // The total line prints the expected, paid and balance totals in that order on one line.
        Assert.Matches($@"TOTAL\s+{Money(1500000)}\s+{Money(6000)}\s+{Money(1494000)}", text);
        Assert.Equal(1, pages);
    }
}
