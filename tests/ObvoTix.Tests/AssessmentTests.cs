/*
 * Drives the academics screens against the in-process SchoolApi through the program's clients and
 * view models, as the UI would. EnrollAsync creates a student master record and places it in a
 * year, term, class and stream, and every test builds its data on top of it. The marks test
 * reaches the view model's private load and save steps by reflection. Each test uses its own
 * academic year or subject code from Unique. The shared server store therefore lets each test read
 * exact counts and lists, with no clean-up needed between tests.
 */
using System.Reflection;
using ObvoTix.DTOs;
using ObvoTix.DTOs.Assessment;
using ObvoTix.Models.Assessment;
using ObvoTix.Services;
using ObvoTix.ViewModels.Assessment;
using Xunit;

namespace ObvoTix.Tests;

/// <summary>
/// Academics jobs: marks grid, papers and components, optional subjects, class-subject
/// configuration and the dashboard counts, through the program's clients and view models.
/// Each test works in its own academic year, so counts and lists are its own.
/// </summary>
[Collection(ApiCollection.Name)]
public class AssessmentTests
{
    /// <summary>
    /// Adds eight upper-case hex characters from a fresh GUID to the prefix, for example "Y" plus
    /// "3F2A9C1B". Every year, subject and student number below is made this way.
    /// </summary>
    private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8].ToUpperInvariant();

    /// <summary>A new student placed in a year, term, class and stream.</summary>
    private static async Task<string> EnrollAsync(string year, string term, string cls, string stream)
    {
        var sn = Unique("AS");
        var basic = StudentsBasicApiClient.CreateDefault();
        // The new student gets the target class and stream as defaults, and its student number
        // doubles as the last name. Assert.True shows the server's message if the step fails.
        var created = await basic.UpsertBasicStudentAsync(new StudentUpsertDto { StudentNumber = sn, FirstName = "Ann", LastName = sn, DefaultClass = cls, DefaultStream = stream });
        Assert.True(created.Success, created.Message);
        // Students = { ... } is a collection initializer. It adds the item to the list the DTO
        // already holds rather than replacing that list.
        var added = await basic.AddStudentsToTermAsync(new AddStudentsToTermDTO
        {
            AcademicYear = year, Term = term, Class = cls, Stream = stream,
            Students = { new AddStudentToTermItemDTO { StudentNumber = sn } }
        });
        Assert.True(added.Success, added.Message);
        return sn;
    }

    /// <summary>Runs one of the marks view model's private load/save steps, as its commands do.</summary>
    private static Task Run(StudentMarksViewModel vm, string method) =>
        (Task)typeof(StudentMarksViewModel).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(vm, null)!;

    /// <summary>
    /// Every marks view model here uses TERM ONE and SENIOR ONE. The year and the subject keep
    /// tests apart.
    /// </summary>
    private static StudentMarksViewModel MarksVm(string year, string subject) =>
        new() { SelectedYear = year, SelectedTerm = "TERM ONE", SelectedClass = "SENIOR ONE", SelectedSubject = subject };

    [Fact]
    public async Task MarksGridHasOneColumnPerComponentAndReadsBackSavedMarks()
    {
        // A new subject code, so the marks grid shows only the papers and components this test
        // creates.
        var subject = Unique("Q");
        var papers = PaperApiClient.CreateDefault();
        var paper = await papers.CreateSubjectPaperAsync(new SubjectPaper { SubjectCode = subject, PaperName = "Paper 1", PaperOrder = 1, IsActive = true });
        var cwa = await papers.CreateComponentAsync(new PaperComponent { PaperId = paper!.PaperId, ComponentCode = "cwa", MaxScore = 20, IsActive = true });
        var eot = await papers.CreateComponentAsync(new PaperComponent { PaperId = paper.PaperId, ComponentCode = "EOT", MaxScore = 80, IsActive = true });
        var year = Unique("Y");
        var first = await EnrollAsync(year, "TERM ONE", "SENIOR ONE", "EAST");
        // The second student is in another stream of the same class. Two grid rows are expected,
        // so the load covers both streams.
        var second = await EnrollAsync(year, "TERM ONE", "SENIOR ONE", "WEST");

        var vm = MarksVm(year, subject);
        await Run(vm, "LoadDataAsync");
        // The components appear in creation order, one grid column each.
        Assert.Equal(new[] { cwa!.ComponentId, eot!.ComponentId }, vm.Components.Select(c => c.ComponentId));
        Assert.Equal("CWA", vm.Components[0].ComponentCode);
        // The Excel export's header names the paper too, so two papers' CWA columns differ.
        Assert.Equal("Paper 1 CWA", vm.Components[0].ToString());
        Assert.Equal(2, vm.GridRows.Count);

        // Only the changed cell is sent; a mark above the component's maximum is refused and stays pending.
        var row = vm.GridRows.Single(r => r.StudentNumber == first);
        // 25 is above CWA's maximum of 20, so the save is refused. The cell stays in
        // DirtyComponents for a later save.
        row.SetMark(cwa.ComponentId, 25m);
        await Run(vm, "SaveDataAsync");
        Assert.StartsWith("Save failed", vm.StatusMessage);
        Assert.Single(row.DirtyComponents);
        // 15.5 lies within the maximum of 20. After a successful save the dirty set is empty, so
        // the cell will not be sent again.
        row.SetMark(cwa.ComponentId, 15.5m);
        await Run(vm, "SaveDataAsync");
        Assert.Equal("Marks saved successfully.", vm.StatusMessage);
        Assert.Empty(row.DirtyComponents);

        // A fresh view model, so the marks come from the server rather than from the first view
        // model's rows.
        var reloaded = MarksVm(year, subject);
        await Run(reloaded, "LoadDataAsync");
        Assert.Equal(15.5m, reloaded.GridRows.Single(r => r.StudentNumber == first)[cwa.ComponentId]);
        // The end-of-term mark was never entered, so it reads as null rather than zero. The second
        // student has no CWA mark either.
        Assert.Null(reloaded.GridRows.Single(r => r.StudentNumber == first)[eot.ComponentId]);
        Assert.Null(reloaded.GridRows.Single(r => r.StudentNumber == second)[cwa.ComponentId]);
    }

    [Fact]
    public async Task PapersAndComponentsAreCreatedEditedAndDeleted()
    {
        var api = PaperApiClient.CreateDefault();
        var subject = Unique("P");
        // The subject code is sent in lower case and returned upper-cased. The rename and the
        // searches below use the upper-case form.
        var paper = await api.CreateSubjectPaperAsync(new SubjectPaper { SubjectCode = subject.ToLowerInvariant(), PaperName = "Paper 1", PaperOrder = 1, IsActive = true });
        Assert.NotNull(paper);
        Assert.Equal(subject, paper!.SubjectCode);

        var renamed = await api.UpdateSubjectPaperAsync(paper.PaperId, new SubjectPaper { PaperId = paper.PaperId, SubjectCode = subject, PaperName = "Paper 2", PaperOrder = 2, IsActive = true });
        Assert.Equal("Paper 2", renamed!.PaperName);
        // Searching by code returns exactly one paper, which has the new name.
        Assert.Equal("Paper 2", (await api.SearchSubjectPapersByCodeAsync(subject)).Single().PaperName);

        var component = await api.CreateComponentAsync(new PaperComponent { PaperId = paper.PaperId, ComponentCode = "A1", MaxScore = 10, IsActive = true });
        var edited = await api.UpdateComponentAsync(component!.ComponentId, new PaperComponent { ComponentId = component.ComponentId, PaperId = paper.PaperId, ComponentCode = "A1", MaxScore = 30, IsActive = true });
        Assert.Equal(30m, edited!.MaxScore);
        // Reading the component back by paper id confirms that the new maximum was stored, not
        // just echoed in the reply.
        Assert.Equal(30m, (await api.SearchComponentsAsync(paperId: paper.PaperId)).Single().MaxScore);

        Assert.True(await api.DeleteComponentAsync(component.ComponentId));
        Assert.Empty(await api.SearchComponentsAsync(paperId: paper.PaperId));
        // The component is deleted before its paper. Both deletes report true, and afterwards
        // neither list contains the deleted item.
        Assert.True(await api.DeleteSubjectPaperAsync(paper.PaperId));
        Assert.DoesNotContain(await api.GetAllSubjectPapersAsync(), p => p.PaperId == paper.PaperId);
    }

    [Fact]
    public async Task OptionalSubjectsLoadSavePerStudentAndImportAndSave()
    {
        var year = Unique("Y");
        const string term = "TERM TWO", cls = "SENIOR THREE";
        var api = OptionalSubjectsApiClient.CreateDefault();
        // ENG is compulsory, while LIT and ART have no compulsory flag set. The optional-subject
        // calls below rely on this configuration.
        Assert.True(await api.ConfigureClassSubjectsAsync(new ClassSubjectConfigDTO
        {
            AcademicYear = year, Term = term, Class = cls,
            Subjects = new()
            {
                new SubjectConfigItem { SubjectCode = "ENG", SubjectName = "English", IsCompulsory = true },
                new SubjectConfigItem { SubjectCode = "LIT", SubjectName = "Literature" },
                new SubjectConfigItem { SubjectCode = "ART", SubjectName = "Art" }
            }
        }));
        var a = await EnrollAsync(year, term, cls, "EAST");
        var b = await EnrollAsync(year, term, cls, "EAST");

        var vm = new OptionalSubjectsViewModel { SelectedYear = year, SelectedTerm = term, SelectedClass = cls };
        await vm.LoadDataAsync();
        Assert.Equal(2, vm.Students.Count);
        // The compulsory subjects show as the code list "ENG" on every student row.
        Assert.All(vm.Students, s => Assert.Equal("ENG", s.CompulsorySubjects));

        // Per student; a subject stored by name comes back as its code through the class subjects.
        Assert.True(await api.SaveStudentOptionalSubjectsAsync(new StudentOptionalSubjectsRequestDTO { StudentTermId = vm.Students.Single(s => s.StudentNumber == a).StudentTermId, SubjectCodes = new() { "Literature" } }));
        // ART is saved by its code. The assertion after the reload checks only the subject stored
        // by name.
        Assert.True(await api.SaveStudentOptionalSubjectsAsync(new StudentOptionalSubjectsRequestDTO { StudentTermId = vm.Students.Single(s => s.StudentNumber == b).StudentTermId, SubjectCodes = new() { "ART" } }));
        await vm.LoadDataAsync();
        Assert.Equal("LIT", vm.Students.Single(s => s.StudentNumber == a).SelectedOptionalSubjects);

        // Import & Save: staged rows (IsModified) replace each student's set; an emptied list clears it.
        var sa = vm.Students.Single(s => s.StudentNumber == a);
        var sb = vm.Students.Single(s => s.StudentNumber == b);
        // Only rows flagged IsModified count as staged. The codes are typed in lower case with a
        // space after the comma.
        sa.SelectedOptionalSubjects = "art, lit"; sa.IsModified = true;
        sb.SelectedOptionalSubjects = ""; sb.IsModified = true;
        // All loaded students are sent, and the flags decide which ones are saved. Both students
        // were flagged here.
        Assert.True(await api.BulkSaveModifiedStudentsAsync(year, term, cls, "", vm.Students.ToList()));
        await vm.LoadDataAsync();
        // "art, lit" comes back as "ART,LIT": upper-cased, trimmed and comma-joined without
        // spaces.
        Assert.Equal("ART,LIT", vm.Students.Single(s => s.StudentNumber == a).SelectedOptionalSubjects);
        // The emptied list reads back as an empty string, not null.
        Assert.Equal("", vm.Students.Single(s => s.StudentNumber == b).SelectedOptionalSubjects);
    }

    [Fact]
    public async Task ClassSubjectConfigurationSavesReloadsAndCopiesToAnotherTerm()
    {
        var year = Unique("Y");
        var api = OptionalSubjectsApiClient.CreateDefault();
        var items = new List<SubjectConfigItem>
        {
            new() { SubjectCode = "ENG", SubjectName = "English", IsCompulsory = true },
            new() { SubjectCode = "LIT", SubjectName = "Literature", MaxStudents = 30 }
        };
        Assert.True(await api.ConfigureClassSubjectsAsync(new ClassSubjectConfigDTO { AcademicYear = year, Term = "TERM ONE", Class = "SENIOR FIVE", Subjects = items }));

        // The dialog reads with lower-case keys.
        var saved = await api.GetClassSubjectsAsync(year.ToLower(), "term one", "senior five");
        Assert.Equal(2, saved.Count);
        var lit = saved.Single(s => s.SubjectCode == "LIT");
        // LIT was saved without the compulsory flag. It reads back as type "Optional" and keeps
        // its limit of 30 students.
        Assert.Equal(("Optional", false, 30), (lit.SubjectType, lit.IsCompulsory, lit.MaxStudents));
        Assert.True(saved.Single(s => s.SubjectCode == "ENG").IsCompulsory);

        // Import to Selected Term sends the same rows to the target the pickers show.
        Assert.True(await api.ConfigureClassSubjectsAsync(new ClassSubjectConfigDTO { AcademicYear = year, Term = "TERM TWO", Class = "SENIOR FIVE", Subjects = items }));
        Assert.Equal(2, (await api.GetClassSubjectsAsync(year.ToLower(), "term two", "senior five")).Count);

        // A save replaces the class's configuration.
        Assert.True(await api.ConfigureClassSubjectsAsync(new ClassSubjectConfigDTO { AcademicYear = year, Term = "TERM ONE", Class = "SENIOR FIVE", Subjects = items.Take(1).ToList() }));
        Assert.Equal("ENG", (await api.GetClassSubjectsAsync(year.ToLower(), "term one", "senior five")).Single().SubjectCode);
    }

    [Fact]
    public async Task DashboardCountsByClassAndStream()
    {
        var year = Unique("Y");
        await EnrollAsync(year, "TERM THREE", "SENIOR ONE", "EAST");
        await EnrollAsync(year, "TERM THREE", "SENIOR ONE", "EAST");
        // Three students in two classes: two in SENIOR ONE EAST and one in SENIOR TWO WEST. These
        // give the expected total of 3, two class groups, and stream counts of 2 and 1.
        await EnrollAsync(year, "TERM THREE", "SENIOR TWO", "WEST");

        var response = await StudentsBasicApiClient.CreateDefault().GetStudentCountByYearTermAsync(year, "TERM THREE");
        Assert.True(response.Success);
        Assert.Equal(3, response.Data!.TotalStudents);
        Assert.Equal(2, response.Data.ByClass!.Count);
        Assert.Equal(2, response.Data.ByClassAndStream!.Single(x => x.Class == "SENIOR ONE" && x.Stream == "EAST").StudentCount);
        Assert.Equal(1, response.Data.ByClassAndStream!.Single(x => x.Class == "SENIOR TWO" && x.Stream == "WEST").StudentCount);
    }
}
