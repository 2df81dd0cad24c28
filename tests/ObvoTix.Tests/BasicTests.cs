/*
 * Drives the term register against the in-process stub server, both through StudentBasicViewModel
 * (load, filter, search, save, import) and through StudentsBasicApiClient calls that stand in for
 * the form, dialog and direct-database pages. Every test first seeds rows with the bulk save and
 * then reads them back with LoadStudentsYearTermClassAsync or the view model's paged list. A
 * random academic year per test keeps each test's rows apart, because the server filters every
 * register query by year and term. Result lists are sorted before comparing, so the server's row
 * order does not matter.
 */
using ObvoTix.DTOs;
using ObvoTix.Helpers;
using ObvoTix.Models.Enrollment;
using ObvoTix.Services;
using ObvoTix.ViewModels;
using Xunit;

namespace ObvoTix.Tests;

/// <summary>
/// Term register (BasicPage): each test uses its own year and student numbers, so tests do not
/// see each other's rows.
/// </summary>
[Collection(ApiCollection.Name)]
public class BasicTests
{
    /// <summary>
    /// The two terms and the default class every seeded row falls into unless a test overrides it.
    /// </summary>
    private const string T1 = "TERM ONE", T2 = "TERM TWO", S1 = "SENIOR ONE";
    /// <summary>
    /// The [Collection] attribute shares one ApiServerFixture across these tests, so this client
    /// reaches the stub server the fixture started.
    /// </summary>
    private readonly StudentsBasicApiClient _api = StudentsBasicApiClient.CreateDefault();

    /// <summary>
    /// "Y" plus 7 hex digits gives a year no other test uses, so each test sees only its own rows.
    /// </summary>
    private static string NewYear() => "Y" + Guid.NewGuid().ToString("N")[..7];
    /// <summary>
    /// Upper-cased because the server stores student numbers upper-cased; the tests compare them
    /// with plain == and Assert.Equal, which are case-sensitive.
    /// </summary>
    private static string NewNumber() => "B" + Guid.NewGuid().ToString("N")[..8].ToUpperInvariant();

    /// <summary>Creates master and term rows through the register's bulk save.</summary>
    private async Task Seed(string year, string term, params StudentBasicBulkRowDTO[] rows)
    {
        // The ??= defaults only fill what a test left unset, so a test overrides a default by
        // setting the field; both names are filled because a new student without them is refused.
        foreach (var r in rows)
        {
            r.AcademicYear ??= year;
            r.Term ??= term;
            r.Class ??= S1;
            r.Stream ??= "EAST";
            r.FirstName ??= "Ann";
            r.LastName ??= "Test";
        }
        // Any refusal fails the test here with the server's message, not later in an assertion
        // about missing rows.
        var res = await _api.BulkUpsertBasicStudentsAsync(new BulkUpsertStudentBasicRequestDTO { Rows = rows.ToList(), AcademicYear = year, Term = term });
        Assert.True(res.Success, res.Message);
    }

    /// <summary>
    /// Stream, category, status and search stay unset, so each test adds only the filters it
    /// checks.
    /// </summary>
    private StudentBasicViewModel Register(string year, string term = T1, string cls = S1) =>
        new() { SelectedYear = year, SelectedTerm = term, SelectedClass = cls };

    [Fact]
    public async Task LoadFiltersByStreamCategoryStatusAndSearch()
    {
        var year = NewYear();
        string a = NewNumber(), b = NewNumber(), c = NewNumber(), d = NewNumber();
        await Seed(year, T1,
            new() { StudentNumber = a, LastName = "Okello", Category = "ARTS" },
            new() { StudentNumber = b, Category = "SCIENCES" },
            new() { StudentNumber = c, Category = "ARTS", Status = "INACTIVE" },
            new() { StudentNumber = d, Stream = "WEST" });

        var vm = Register(year);
        vm.SelectedStream = "EAST";
        await vm.LoadDataAsync();
        // c is also in EAST but is INACTIVE, and d is in WEST; with no status chosen, only a and b
        // are expected.
        Assert.Equal(new[] { a, b }.OrderBy(x => x), vm.PagedStudentBasic.Select(r => r.StudentNumber).OrderBy(x => x));
        // Freshly loaded rows must not be dirty, or the save in the next test would send every
        // row.
        Assert.All(vm.PagedStudentBasic, r => Assert.False(r.IsDirty));

        // The EAST stream stays selected; a and c are both ARTS, but c is inactive, leaving a.
        vm.SelectedCategory = "ARTS";
        await vm.LoadDataAsync();
        Assert.Equal(a, Assert.Single(vm.PagedStudentBasic).StudentNumber);

        vm.SelectedCategory = null;
        // "okel" matches a's last name "Okello" regardless of case.
        vm.CurrentSearchText = "okel";
        await vm.SearchStudentsAsync();
        Assert.Equal(a, Assert.Single(vm.PagedStudentBasic).StudentNumber);

        vm.CurrentSearchText = "";
        // Category and search are cleared first, so only the stream EAST and INACTIVE filters
        // apply, which match c alone.
        vm.StatusFilter = "INACTIVE";
        await vm.LoadDataAsync();
        Assert.Equal(c, Assert.Single(vm.PagedStudentBasic).StudentNumber);
    }

    [Fact]
    public async Task SaveSendsOnlyEditedRows()
    {
        var year = NewYear();
        string a = NewNumber(), b = NewNumber();
        await Seed(year, T1, new() { StudentNumber = a, Section = "DAY" }, new() { StudentNumber = b, Section = "DAY" });
        var vm = Register(year);
        await vm.LoadDataAsync();

        vm.PagedStudentBasic.Single(r => r.StudentNumber == a).Section = "BOARDING";
        // Someone else changes b meanwhile; a save of every row would put b back.
        await Seed(year, T1, new StudentBasicBulkRowDTO { StudentNumber = b, Section = "BOARDING" });
        await vm.SaveDataAsync();

        // One record, not two: b was not dirty, so it was not sent.
        Assert.Equal("Saved 1 record(s)", vm.StatusMessage);
        var rows = await _api.LoadStudentsYearTermClassAsync(year, T1, S1);
        // Both rows hold BOARDING: a from this save, and b from the second seed, which a save of
        // every row would have turned back to DAY.
        Assert.All(rows, r => Assert.Equal("BOARDING", r.Section));
    }

    [Fact]
    public async Task FormSavesMasterThenTermRecord()
    {
        var year = NewYear();
        var a = NewNumber();
        await Seed(year, T1, new StudentBasicBulkRowDTO { StudentNumber = a });
        var row = Assert.Single(await _api.LoadStudentsYearTermClassAsync(year, T1, S1));

        // The two calls StudentBasicForm.SaveAsync makes.
        await _api.UpsertBasicStudentAsync(new StudentUpsertDto { StudentNumber = a, FirstName = "Grace", LastName = "Akello", Gender = "FEMALE", LIN = "L1" });
        // Matched by StudentTermId, so the existing row moves to SENIOR TWO instead of a second
        // row being added.
        await _api.UpsertStudentTermAsync(new UpsertStudentTermRequestDTO
        {
            StudentTermId = row.StudentTermId, StudentNumber = a, AcademicYear = year, Term = T1,
            Class = "SENIOR TWO", Stream = "NORTH", Section = "DAY", House = "NILE", Status = "ACTIVE"
        });

        // The row left SENIOR ONE, and the same StudentTermId shows up under SENIOR TWO below.
        Assert.Empty(await _api.LoadStudentsYearTermClassAsync(year, T1, S1));
        var moved = Assert.Single(await _api.LoadStudentsYearTermClassAsync(year, T1, "SENIOR TWO"));
        // The names, gender and LIN come from the master call, the stream and house from the term
        // call; the server fills defaultHouse from the term row's house first, so NILE appears
        // there.
        Assert.Equal((row.StudentTermId, "Grace", "Akello", "FEMALE", "L1", "NORTH", "NILE"),
            (moved.StudentTermId, moved.FirstName, moved.LastName, moved.Gender, moved.LIN, moved.Stream, moved.DefaultHouse));
    }

    [Fact]
    public async Task MissingBetweenTermsThenAddAndExclude()
    {
        var year = NewYear();
        string a = NewNumber(), b = NewNumber(), c = NewNumber();
        await Seed(year, T1, new() { StudentNumber = a }, new() { StudentNumber = b }, new() { StudentNumber = c });
        // TERM TWO holds only c, so a and b are the ones missing from it.
        await Seed(year, T2, new StudentBasicBulkRowDTO { StudentNumber = c });

        var missing = await _api.GetStudentsMissingBetweenTermsAsync(year, T1, T2);
        Assert.Equal(new[] { a, b }.OrderBy(x => x), missing.Select(m => m.StudentNumber).OrderBy(x => x));

        // The requests MissingStudentsDialog builds.
        var add = await _api.AddStudentsToTermAsync(new AddStudentsToTermDTO
        {
            AcademicYear = year, Term = T2, Class = S1,
            Students = { new AddStudentToTermItemDTO { StudentNumber = a, Status = "ACTIVE" } }
        });
        var exclude = await _api.ExcludeStudentFromTermAsync(new ExcludeStudentFromTermDTO
        {
            AcademicYear = year, Term = T2, Class = S1,
            Students = { new AddStudentToTermItemDTO { StudentNumber = b, Status = "INACTIVE" } }
        });
        Assert.True(add.Success && exclude.Success, add.Message + exclude.Message);

        // Nobody is missing afterwards: b now has a TERM TWO row too, only marked INACTIVE.
        Assert.Empty(await _api.GetStudentsMissingBetweenTermsAsync(year, T1, T2));
        // The ACTIVE filter leaves out the excluded b.
        var term2 = await _api.LoadStudentsYearTermClassAsync(year, T2, S1, status: "ACTIVE");
        Assert.Equal(new[] { a, c }.OrderBy(x => x), term2.Select(r => r.StudentNumber).OrderBy(x => x));
    }

    [Fact]
    public async Task ImportedNewAndEditedRowsAreSaved()
    {
        var year = NewYear();
        string a = NewNumber(), n = NewNumber(), c = NewNumber();
        await Seed(year, T1, new StudentBasicBulkRowDTO { StudentNumber = a });
        var vm = Register(year);
        await vm.LoadDataAsync();

        // Rows as BasicExcelHelper.ImportFromExcel reads them and PreviewAndHighlight marks them.
        var edited = new StudentBasicClientModel { StudentTermId = vm.PagedStudentBasic[0].StudentTermId, StudentNumber = a, AcademicYear = year, Term = T1, Class = S1, Stream = "SOUTH" };
        // Both names are given because a student new to the master is refused without them.
        var added = new StudentBasicClientModel { StudentNumber = n, FirstName = "Peter", LastName = "Mugisha", AcademicYear = year, Term = T1, Class = S1, Stream = "EAST" };
        // A sheet row with a blank class takes the selected class and keeps its category.
        var noClass = new StudentBasicClientModel { StudentNumber = c, FirstName = "Ruth", LastName = "Nakato", AcademicYear = year, Term = T1, Class = "", Stream = "EAST", Category = "ARTS" };
        ImportStatusStore.SetStatus(edited, "EDITED");
        ImportStatusStore.SetStatus(added, "NEW");
        ImportStatusStore.SetStatus(noClass, "NEW");
        // Rows are passed with their import status set; EDITED and NEW are the marks
        // PreviewAndHighlight gives.
        await vm.ApplyImportedRowsAsync(new() { edited, added, noClass });

        var rows = await _api.LoadStudentsYearTermClassAsync(year, T1, S1);
        Assert.Equal("SOUTH", rows.Single(r => r.StudentNumber == a).Stream);
        Assert.Equal("Mugisha", rows.Single(r => r.StudentNumber == n).LastName);
        Assert.Equal("ARTS", rows.Single(r => r.StudentNumber == c).Category);

        // Import Only leaves a new row in the shown list alone (PreviewAndHighlight adds it there);
        // Save sends it too.
        var staged = NewNumber();
        vm.PagedStudentBasic.Add(new StudentBasicClientModel { StudentNumber = staged, FirstName = "Sam", LastName = "Okot", AcademicYear = year, Term = T1, Class = S1, Stream = "EAST" });
        await vm.SaveDataAsync();
        Assert.Contains(await _api.LoadStudentsYearTermClassAsync(year, T1, S1), r => r.StudentNumber == staged);
    }

    [Fact]
    public async Task DirectDbSaveMatchesNewRowsByStudentNumber()
    {
        var year = NewYear();
        var a = NewNumber();
        // The seeded LIN L9 is what the blank LIN sent below must not wipe out.
        await Seed(year, T1, new StudentBasicBulkRowDTO { StudentNumber = a, LIN = "L9" });
        var row = Assert.Single(await _api.LoadStudentsYearTermClassAsync(year, T1, S1));

        // StudentBasicDirectDbPage's save: an edited loaded row (LIN never loaded, so blank) and
        // an imported row with no term id yet.
        Assert.True(await _api.BulkUpsertStudentsAsync(new()
        {
            new() { StudentTermId = row.StudentTermId, StudentNumber = a, Section = "DAY", LIN = "" },
            new() { StudentNumber = a, AcademicYear = year, Term = T2, Class = S1, Stream = "EAST", Status = "ACTIVE", LIN = "" }
        }));

        // A new student with no names is refused, so the page does not report the save as done.
        Assert.False(await _api.BulkUpsertStudentsAsync(new() { new() { StudentNumber = NewNumber(), AcademicYear = year, Term = T1, Class = S1 } }));

        var saved = Assert.Single(await _api.LoadStudentsYearTermClassAsync(year, T1, S1));
        // Section took DAY while LIN kept L9, so the empty LIN did not clear the stored value.
        Assert.Equal(("DAY", "L9"), (saved.Section, saved.LIN));
        // The second row had no term id and was matched by student number, giving a a TERM TWO
        // row.
        Assert.Equal(a, Assert.Single(await _api.LoadStudentsYearTermClassAsync(year, T2, S1)).StudentNumber);
    }

    [Fact]
    public async Task CountByYearTermCountsActiveRowsPerClassAndStream()
    {
        var year = NewYear();
        await Seed(year, T1,
            new() { StudentNumber = NewNumber() },
            new() { StudentNumber = NewNumber(), Stream = "WEST" },
            new() { StudentNumber = NewNumber(), Class = "SENIOR TWO" },
            new() { StudentNumber = NewNumber(), Status = "INACTIVE" });

        var res = await _api.GetStudentCountByYearTermAsync(year, T1);

        Assert.True(res.Success);
        // Four rows are seeded but one is INACTIVE, so 3 are counted: SENIOR ONE/EAST, SENIOR
        // ONE/WEST and SENIOR TWO/EAST, making 2 classes and 3 class-and-stream pairs.
        Assert.Equal(3, res.Data!.TotalStudents);
        Assert.Equal(2, res.Data.ByClass!.Count);
        Assert.Equal(3, res.Data.ByClassAndStream!.Count);
        Assert.Equal(1, res.Data.ByClassAndStream.Single(x => x.Class == S1 && x.Stream == "WEST").StudentCount);
    }
}
