using System.Diagnostics;
using ObvoTix.DTOs.Assessment;
using ObvoTix.Helpers;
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
        var path = Path.Combine(Path.GetTempPath(), $"obvotix-{Guid.NewGuid():N}.pdf");
        try
        {
            write(path);
            var psi = new ProcessStartInfo("pdftotext", $"-layout \"{path}\" -") { RedirectStandardOutput = true };
            using var p = Process.Start(psi)!;
            var text = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
            // pdftotext ends every page with a form feed.
            return (text, text.Count(c => c == '\f'));
        }
        finally
        {
            File.Delete(path);
        }
    }

    private static string Uid() => "S" + Guid.NewGuid().ToString("N")[..8].ToUpperInvariant();

    [Fact]
    public void GridExportPrintsHeadersAndEveryRow()
    {
        var rows = Enumerable.Range(1, 3).Select(i => new List<string> { Uid(), $"Pupil{i}", "S.1" }).ToList();

        var (text, pages) = Render(f => PdfGridHelper.ExportRows(f, "Students Basic Information", new() { "Student Number", "First Name", "Class" }, rows));

        Assert.Contains("STUDENTS BASIC INFORMATION", text);
        Assert.Contains("Student Number", text);
        Assert.All(rows, r => Assert.Contains(r[0], text));
        Assert.Contains("Records: 3", text);
        Assert.Equal(1, pages);
    }

    [Fact]
    public void OptionalSubjectsListRunsOntoASecondPage()
    {
        var students = Enumerable.Range(1, 60).Select(i => new StudentEnrollmentDTO
        {
            RowNum = i, StudentNumber = Uid(), FirstName = $"First{i}", LastName = $"Last{i}",
            CompulsorySubjects = "ENG,MTC", SelectedOptionalSubjects = "ART,MUS", OptionalCount = 2
        }).ToList();

        var (text, pages) = Render(f => PdfGridHelper.ExportOptionalSubjects(students, f, "2025", "TERM 1", "S.3"));

        Assert.Contains("OPTIONAL SUBJECTS REPORT", text);
        Assert.Contains("2025 TERM 1 - S.3", text);
        Assert.Contains("Last60 First60", text);
        Assert.Contains("ART, MUS", text);
        Assert.Contains("Records: 60", text);
        Assert.Equal(2, pages);
        Assert.Contains("Page 2 of 2", text);
    }
}
