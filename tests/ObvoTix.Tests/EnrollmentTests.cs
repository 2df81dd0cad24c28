/*
 * Exercises the student master client, the dashboard client and the enrollment view models against
 * the shared server. Each test creates students with GUID-based numbers or name tokens, so it can
 * pick out its own rows from a database other tests also write to. For the same reason, dashboard
 * checks compare counts before and after. Upsert and Find form the common path: upsert through a
 * new master client, then read the one matching row back through the fast paged load, using the
 * number as search text.
 */
using ObvoTix.DTOs;
using ObvoTix.Helpers;
using ObvoTix.Models.Enrollment;
using ObvoTix.Services;
using ObvoTix.ViewModels;
using Xunit;

namespace ObvoTix.Tests;

/// <summary>
/// Enrollment jobs through the program's own clients and view models: dashboard, Student Master
/// register (paging, upsert, save of edited rows), bulk insert and the photo album's term load.
/// </summary>
[Collection(ApiCollection.Name)]
public class EnrollmentTests
{
    /// <summary>
    /// ENR- followed by ten upper-cased hex digits of a new GUID.
    /// </summary>
    private static string NewNumber() => "ENR-" + Guid.NewGuid().ToString("N")[..10].ToUpperInvariant();

    /// <summary>
    /// Only the number and names are required. Optional fields left null go out as null, and
    /// UpsertCreatesThenUpdatesOnlyTheFieldsSent shows the server then keeps what it had stored.
    /// </summary>
    private static async Task<UpsertStudentMasterResponseDTO> Upsert(string number, string first, string last,
        string? gender = null, string? status = null, string? cls = null, string? username = null, string? section = null)
    {
        return await ApiClientFactory.CreateMasterClient().UpsertMasterStudentAsync(new StudentUpsertDto
        {
            StudentNumber = number, FirstName = first, LastName = last, Gender = gender,
            Status = status, DefaultClass = cls, Username = username, Section = section
        });
    }

    /// <summary>
    /// A null cursor starts from the first page. A page of 50 searched by the student number should
    /// hold exactly one row; Single fails the test otherwise.
    /// </summary>
    private static async Task<MasterStudentData> Find(string number) =>
        (await ApiClientFactory.CreateMasterClient().LoadStudentsFastAsync(null, 50, number, null)).Single();

    [Fact]
    public async Task DashboardCountsFollowUpsertedStudents()
    {
        var dashboard = DashboardApiClient.CreateDefault();
        // This snapshot is taken first because other tests add students to the same counts.
        var before = await dashboard.GetDashboardStatsAsync();
        // A unique class name makes the per-class count depend only on the two students added
        // here.
        var cls = "CLASS " + NewNumber();

        await Upsert(NewNumber(), "Ann", "Okello", "FEMALE", "ACTIVE", cls);
        await Upsert(NewNumber(), "John", "Mugisha", "MALE", "INACTIVE", cls);

        // The fourth element of the tuple is not checked.
        var (stats, byYear, byClass, _) = await dashboard.GetAllDashboardDataAsync();
        // Ann is female and active, and John is male and inactive, so each gender count and the
        // inactive count rise by one, and the total and today's admissions rise by two.
        Assert.Equal(before.TotalStudents + 2, stats!.TotalStudents);
        Assert.Equal(before.InactiveStudents + 1, stats.InactiveStudents);
        Assert.Equal(before.MaleStudents + 1, stats.MaleStudents);
        Assert.Equal(before.FemaleStudents + 1, stats.FemaleStudents);
        Assert.Equal(before.AdmissionsToday + 2, stats.AdmissionsToday);
        // The per-year count only needs to include at least these two, because other tests add
        // students in the same year.
        Assert.Contains(byYear!, y => y.AcademicYear == DateTime.Today.Year && y.EnrollmentCount >= 2);
        // Only active students count per class.
        Assert.Equal(1, byClass!.Single(c => c.ClassName == cls.ToUpperInvariant()).StudentCount);
    }

    [Fact]
    public async Task MasterKeysetPagingHonoursSearchAndStatus()
    {
        var token = "Pg" + Guid.NewGuid().ToString("N")[..8];
        await Upsert(NewNumber(), token, "One");
        await Upsert(NewNumber(), token, "Two");
        await Upsert(NewNumber(), token, "Three", status: "INACTIVE");
        var api = ApiClientFactory.CreateMasterClient();

        // The register's scroll paging: the last row's StudentId is the next cursor.
        var page1 = (await api.LoadStudentsFastAsync(null, 1, token.ToUpperInvariant(), "ACTIVE")).ToList();
        // Page 1 searches the upper-cased token and later pages the original one, so search is
        // expected to ignore case. Each page asks for one row after the previous row's StudentId.
        var page2 = (await api.LoadStudentsFastAsync(page1[^1].StudentId, 1, token, "ACTIVE")).ToList();
        var page3 = await api.LoadStudentsFastAsync(page2[^1].StudentId, 1, token, "ACTIVE");

        Assert.Equal("One", Assert.Single(page1).LastName);
        Assert.Equal("Two", Assert.Single(page2).LastName);
        // The cursor works as "StudentId greater than the last", so ids rise from page to page.
        Assert.True(page2[0].StudentId > page1[0].StudentId);
        // Page 3 is empty because "Three" is inactive and the status filter leaves it out.
        Assert.Empty(page3);
        Assert.Equal("Three", Assert.Single(await api.LoadStudentsFastAsync(null, 50, token, "INACTIVE")).LastName);
    }

    [Fact]
    public async Task UpsertCreatesThenUpdatesOnlyTheFieldsSent()
    {
        var number = NewNumber();
        var created = await Upsert(number, "Grace", "Nakato", "FEMALE", cls: "SENIOR ONE", username: "gnakato", section: "DAY");
        // The same number in lower case, with no gender, class, username or section, is expected
        // to update the existing student, not create a new one.
        var updated = await Upsert(number.ToLowerInvariant(), "Grace", "Namata");

        Assert.Equal(("CREATE", "UPDATE"), (created.Operation, updated.Operation));
        var row = await Find(number);
        // Fields not sent keep their first values, and the status reads ACTIVE although neither
        // upsert set one.
        Assert.Equal(("Namata", "FEMALE", "SENIOR ONE", "gnakato", "DAY", "ACTIVE"),
            (row.LastName, row.Gender, row.DefaultClass, row.Username, row.Section, row.Status));

        var missingNames = await Upsert(NewNumber(), "", "");
        // Empty first and last names are refused with Success false rather than an exception.
        Assert.False(missingNames.Success);
    }

    [Fact]
    public async Task MasterSaveSendsOnlyEditedRowsWithUsernameAndSection()
    {
        var token = "Sv" + Guid.NewGuid().ToString("N")[..8];
        string a = NewNumber(), b = NewNumber();
        await Upsert(a, token, "Kept");
        await Upsert(b, token, "Edited");
        var vm = new StudentMasterViewModel();
        var rowNum = 1;
        foreach (var r in await ApiClientFactory.CreateMasterClient().LoadStudentsFastAsync(null, 50, token, "ACTIVE"))
            vm.Students.Add(StudentMasterViewModel.ToRow(r, rowNum++));

        // A loaded row is clean; an edited one is dirty.
        var kept = vm.Students.Single(s => s.StudentNumber == a);
        var edited = vm.Students.Single(s => s.StudentNumber == b);
        // A freshly converted row starts clean.
        Assert.False(kept.IsDirty);
        edited.Username = "edited.user";
        edited.Section = "BOARDING";
        // Changing Username and Section through the row's setters marks it dirty.
        Assert.True(edited.IsDirty);

        // The test expects SaveDataAsync to send only dirty rows, so the message counts one
        // record, and a successful save clears the dirty flag.
        await vm.SaveDataAsync();

        // The exact message text is compared, so any change to its wording breaks this test.
        Assert.Equal("✓ Saved 1 record(s)", vm.StatusMessage);
        Assert.False(edited.IsDirty);
        var saved = await Find(b);
        Assert.Equal(("edited.user", "BOARDING"), (saved.Username, saved.Section));
    }

    [Fact]
    public async Task ApplyImportSendsEditedRowsAndKeepsTheStreamTheGridDoesNotShow()
    {
        var number = NewNumber();
        // The stream is set only on the master record, and the imported row below never mentions
        // it.
        await ApiClientFactory.CreateMasterClient().UpsertMasterStudentAsync(new StudentUpsertDto
        {
            StudentNumber = number, FirstName = "Imp", LastName = "Old", DefaultStream = "EAST"
        });

        // An imported row holds only the grid's columns, and the grid has no stream column.
        var row = new StudentMasterClientModel { StudentNumber = number, FirstName = "Imp", LastName = "New" };
        // The test relies on this status for ApplyImportedRowsAsync to send the row.
        ImportStatusStore.SetStatus(row, "EDITED");
        await new StudentMasterViewModel().ApplyImportedRowsAsync(new() { row });

        var saved = await Find(number);
        // The last name changes but DefaultStream stays EAST, so the import is expected to leave
        // alone fields the row has as null.
        Assert.Equal(("New", "EAST"), (saved.LastName, saved.DefaultStream));
    }

    [Fact]
    public async Task BulkInsertNumbersRowsOnFromTheGridAndInsertsThem()
    {
        // A random sequence from 1000 to 8999 keeps the generated numbers unlikely to clash
        // between runs.
        var seq = Random.Shared.Next(1000, 9000);
        var vm = new BulkInsertViewModel { RowCount = 3, DefaultFirstNamePrefix = "Bulk" + seq, DefaultClass = "SENIOR TWO" };
        // A row already in the grid sets where the numbering continues.
        vm.Students.Add(new Models.Enrollment.StudentMasterClientModel { RowNum = 1, StudentNumber = $"VHS-00-{seq}", FirstName = "Seed", LastName = "Row" });

        // GenerateRowsCommand appends RowCount rows after the existing one.
        vm.GenerateRowsCommand.Execute(null);

        // Numbering continues from the seed's sequence but uses the current year's last two
        // digits. With seed VHS-00-4321 in 2025, the new rows are VHS-25-4322, VHS-25-4323 and
        // VHS-25-4324.
        var yy = (DateTime.Now.Year % 100).ToString("00");
        Assert.Equal(new[] { $"VHS-{yy}-{seq + 1}", $"VHS-{yy}-{seq + 2}", $"VHS-{yy}-{seq + 3}" },
            vm.Students.Skip(1).Select(s => s.StudentNumber));
        // The last row's first name is the prefix followed by 4, matching the last of the four
        // grid rows.
        Assert.Equal($"Bulk{seq}4", vm.Students[^1].FirstName);

        vm.InsertCommand.Execute(null);
        // ICommand.Execute returns before the insert finishes, so the loop polls every 50 ms, up
        // to 100 times (about five seconds), until every row reports SAVED.
        for (var i = 0; i < 100 && vm.Students.Any(s => s.ImportStatus != "SAVED"); i++)
            await Task.Delay(50);

        // The seed row is included, so it is inserted as well.
        Assert.All(vm.Students, s => Assert.Equal("SAVED", s.ImportStatus));
        var inserted = await Find($"VHS-{yy}-{seq + 3}");
        Assert.Equal(($"Bulk{seq}4", "SENIOR TWO"), (inserted.FirstName, inserted.DefaultClass));
    }

    [Fact]
    public async Task PhotoAlbumLoadsTheTermAcrossAllClasses()
    {
        string a = NewNumber(), b = NewNumber();
        await Upsert(a, "Photo", "Alpha");
        await Upsert(b, "Photo", "Beta");
        // The picker's default year and term are the ones the album loads.
        var picker = new PickerDataService();
        var students = StudentsApiClient.CreateDefault();
        // The two students go into different classes of the same term, so the load must span
        // classes.
        foreach (var (number, cls) in new[] { (a, "SENIOR ONE"), (b, "SENIOR THREE") })
            await students.AddStudentsToTermAsync(new AddStudentsToTermDTO
            {
                AcademicYear = picker.DefaultYear, Term = picker.DefaultTerm, Class = cls,
                Students = { new AddStudentToTermItemDTO { StudentNumber = number } }
            });

        // The album's request: "All" classes is an empty class, "All" streams no stream.
        var rows = await students.LoadStudentsAsync(picker.DefaultYear, picker.DefaultTerm, className: "", stream: null, status: "ACTIVE");
        // Other students of the term also come back, so only these two are kept. Sorting by last
        // name puts Alpha (SENIOR ONE) before Beta (SENIOR THREE).
        var mine = rows.Where(r => r.StudentNumber == a || r.StudentNumber == b).OrderBy(r => r.LastName).ToList();

        Assert.Equal(new[] { "SENIOR ONE", "SENIOR THREE" }, mine.Select(r => r.Class));
        Assert.All(mine, r => Assert.Equal((picker.DefaultYear, picker.DefaultTerm), (r.AcademicYear, r.Term)));
        // Student a is active, so it must not appear under the INACTIVE filter.
        Assert.DoesNotContain(await students.LoadStudentsAsync(picker.DefaultYear, picker.DefaultTerm, "", null, "INACTIVE"),
            r => r.StudentNumber == a);
    }
}
