/*
 * Runs the administration page's calls through AdminApiClient against the SchoolApi server that
 * the "api" collection fixture starts once and shares with the other test classes, then checks the
 * start-up update check. The grade, subject, holiday, comment and term-settings tests each build a
 * key from Unique so that they match only their own rows in the shared store. Each of them adds a
 * row, finds it again through the list call, edits it by the id it got back, and deletes it. The
 * users test relies on accounts from the server's settings file and changes one account's status.
 * The update test writes installer files into a folder and removes them in finally.
 */
using System.Net.Http.Json;
using System.Text.Json;
using ObvoTix.Services;
using ObvoTix.Services.Updates;
using Xunit;

namespace ObvoTix.Tests;

/// <summary>
/// Administration page jobs through AdminApiClient (as the page and its dialogs call it), and the
/// start-up update check through UpdateService.
/// </summary>
[Collection(ApiCollection.Name)]
public class AdminTests
{
    /// <summary>
    /// xUnit builds a new instance of the class for each test, so every test gets its own client
    /// object.
    /// </summary>
    private readonly AdminApiClient _admin = ApiClientFactory.CreateAdminClient();

    /// <summary>
    /// Takes the first eight hex characters of a fresh GUID and upper-cases them; a GUID beginning
    /// 3f2a9c1b gives "3F2A9C1B". Used as a suffix so a test's names differ from those of other
    /// tests and earlier runs within the same server process.
    /// </summary>
    private static string Unique() => Guid.NewGuid().ToString("N")[..8].ToUpperInvariant();

    [Fact]
    public async Task UsersFilterBySearchRoleAndDepartmentThenApprove()
    {
        // The page lower-cases the search text; the users come from SchoolApi's settings file.
        var pending = Assert.Single(await _admin.GetUserAccountsAsync("mugisha", null, null));
        Assert.Equal("newteacher", pending.Username);

        // An empty search with a role and a department returns every account that passes both
        // filters. The next two lines require the approved account to be among them and every row
        // to match both filters.
        var teachers = await _admin.GetUserAccountsAsync("", "Teacher", "Academics");
        Assert.Contains(teachers, u => u.Id == pending.Id);
        Assert.All(teachers, u => Assert.True(u.Role == "Teacher" && u.Department == "Academics"));
        // A null search behaves like the empty one here, and no Teacher account is expected in
        // Finance.
        Assert.Empty(await _admin.GetUserAccountsAsync(null, "Teacher", "Finance"));

        await _admin.ApproveUserAsync(pending.Id);
        // The approval is read back from the raw endpoint rather than through the client. The
        // first element of the envelope's data array is taken as the approved account.
        var json = await ApiClientFactory.GetCurrentClient().GetFromJsonAsync<JsonElement>("api/Admin/users?search=newteacher");
        Assert.Equal("Active", json.GetProperty("data")[0].GetProperty("status").GetString());
        // No account has id -1, so the approve call must fail. ThrowsAnyAsync accepts any
        // exception type, including derived ones.
        await Assert.ThrowsAnyAsync<Exception>(() => _admin.ApproveUserAsync(-1));
    }

    [Fact]
    public async Task GradeScaleAddEditDelete()
    {
        var grade = "G" + Unique();
        // An id of 0 adds a row. The edit passes the id returned by the list, and the Single call
        // after it proves that the edit changed that row rather than adding one.
        await _admin.SaveGradeScaleAsync(0, 40, 49, grade, "Pass", true);
        var added = Assert.Single(await _admin.GetGradeScalesAsync(), g => g.Grade == grade);

        await _admin.SaveGradeScaleAsync(added.GradeId, 45, 49, grade, "Fair", true);
        var edited = Assert.Single(await _admin.GetGradeScalesAsync(), g => g.Grade == grade);
        Assert.Equal((45m, "Fair"), (edited.MinMark, edited.Remark));

        await _admin.DeleteGradeScaleAsync(added.GradeId);
        Assert.DoesNotContain(await _admin.GetGradeScalesAsync(), g => g.Grade == grade);
    }

    [Fact]
    public async Task SubjectAddEditDeleteIsTheSubjectListThePapersScreenReads()
    {
        var code = "S" + Unique();
        await _admin.SaveSubjectCategoryAsync(0, code, "Geography", false, true);
        var added = Assert.Single(await _admin.GetSubjectCategoriesAsync(), s => s.SubjectCode == code);
        // Saving a second subject with the same code and id 0 must throw. The exception message
        // must carry the refusal text exactly.
        var refused = await Assert.ThrowsAnyAsync<Exception>(() => _admin.SaveSubjectCategoryAsync(0, code, "Again", false, true));
        Assert.Equal($"Subject code {code} already exists.", refused.Message);

        await _admin.SaveSubjectCategoryAsync(added.SubjectId, code, "Physical Geography", false, true);
        // The renamed subject must appear in PaperApiClient's subject list, so both clients read
        // the same subjects.
        Assert.Contains(await PaperApiClient.CreateDefault().GetAllSubjectsAsync(), s => s.SubjectCode == code && s.SubjectName == "Physical Geography");

        await _admin.DeleteSubjectCategoryAsync(added.SubjectId);
        Assert.DoesNotContain(await _admin.GetSubjectCategoriesAsync(), s => s.SubjectCode == code);
    }

    [Fact]
    public async Task HolidayAddEditDelete()
    {
        var title = "Holiday " + Unique();
        await _admin.SaveHolidayAsync(0, "2026", title, new DateTime(2026, 10, 9), new DateTime(2026, 10, 9), "Independence", "Public Holiday");
        var added = Assert.Single(await _admin.GetHolidaysAsync(), h => h.Title == title);

        // Keeps the title and id, extends the end date by one day and changes the description. The
        // following assertion checks both changes.
        await _admin.SaveHolidayAsync(added.Id, "2026", title, new DateTime(2026, 10, 9), new DateTime(2026, 10, 10), "Two days", "Public Holiday");
        var edited = Assert.Single(await _admin.GetHolidaysAsync(), h => h.Title == title);
        Assert.Equal((new DateTime(2026, 10, 10), "Two days"), (edited.EndDate, edited.Description));

        await _admin.DeleteHolidayAsync(added.Id);
        Assert.DoesNotContain(await _admin.GetHolidaysAsync(), h => h.Title == title);
    }

    [Fact]
    public async Task CommentAddEditDelete()
    {
        var text = "Good work " + Unique();
        await _admin.SaveCommentAsync(0, "2026", "TERM ONE", "Conduct", text, true, "S1", "A", 70, 100);
        var added = Assert.Single(await _admin.GetCommentsAsync(), c => c.CommentText == text);

        // The edit dialog sends category, text and active flag; the rest comes from the row.
        await _admin.SaveCommentAsync(added.Id, added.AcademicYear, added.Term, "Absence", text + "!", false, added.Class, added.Stream, added.MinMark, added.MaxMark);
        var edited = Assert.Single(await _admin.GetCommentsAsync(), c => c.Id == added.Id);
        // Checks the three fields the dialog changed, and checks that the class and the minimum
        // mark passed back from the row are unchanged.
        Assert.Equal(("Absence", text + "!", false, "S1", 70m), (edited.CommentType, edited.CommentText, edited.IsActive, edited.Class, edited.MinMark));

        await _admin.DeleteCommentAsync(added.Id);
        Assert.DoesNotContain(await _admin.GetCommentsAsync(), c => c.Id == added.Id);
    }

    [Fact]
    public async Task TermSettingsSavedTwiceForTheSameYearAndTermStayOneRow()
    {
        var year = "Y" + Unique();
        await _admin.SaveTermSettingsAsync(year, "TERM TWO", new DateTime(2026, 5, 25), new DateTime(2026, 8, 14), new DateTime(2026, 8, 14));
        // A second save for the same year and term, with different dates. The Single call below
        // requires it to replace the first row rather than add a second one. Its third and fifth
        // dates are the ones read back as start and closing date.
        await _admin.SaveTermSettingsAsync(year, "TERM TWO", new DateTime(2026, 5, 26), new DateTime(2026, 8, 21), new DateTime(2026, 8, 20));

        var row = Assert.Single(await _admin.GetTermSettingsAsync(), t => t.AcademicYear == year);
        Assert.Equal((new DateTime(2026, 5, 26), new DateTime(2026, 8, 20)), (row.StartDate, row.ClosingDate));

        // Term settings are deleted by year and term, with no id.
        await _admin.DeleteTermSettingsAsync(year, "TERM TWO");
        Assert.DoesNotContain(await _admin.GetTermSettingsAsync(), t => t.AcademicYear == year);
    }

    [Fact]
    public async Task UpdateCheckFindsANewerInstallerAndNoneWhenTheFolderHoldsNoNewerOne()
    {
        // SchoolApi's settings name the folder "updates" beside the server, i.e. in the test output.
        var folder = Path.Combine(AppContext.BaseDirectory, "updates");
        // CreateDirectory does nothing if the folder already exists.
        Directory.CreateDirectory(folder);
        // The version in each file name follows the underscore. 0.9.5 is below the program's
        // version, and 1.0.1 is above it.
        var older = Path.Combine(folder, "SchoolEasySetup_0.9.5.exe");
        var newer = Path.Combine(folder, "SchoolEasySetup_1.0.1.exe");
        try
        {
            File.WriteAllText(older, "old installer");
            Assert.Null(await UpdateService.CheckForUpdateAsync());   // the program is 1.0.0.0

            File.WriteAllText(newer, "new installer");
            var update = await UpdateService.CheckForUpdateAsync();
            Assert.NotNull(update);
            // The reported version is the one taken from the newer installer's file name.
            Assert.Equal("1.0.1", update!.LatestVersion);
            using var http = new HttpClient();
            // The download URL must serve the file's own bytes, so the text read back equals what
            // was written.
            Assert.Equal("new installer", await http.GetStringAsync(update.DownloadUrl));
        }
        finally
        {
            // File.Delete does not throw for a missing file, so this cleanup also works when the
            // test failed before writing the newer installer.
            File.Delete(older);
            File.Delete(newer);
        }
    }
}
