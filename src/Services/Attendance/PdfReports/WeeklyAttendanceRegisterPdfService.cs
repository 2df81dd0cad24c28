/*
 * Builds a one-page-wide A4 PDF attendance register for one week and one session of a class, and
 * writes it to a file. Generate stamps the rows with the week and session number, then lays out
 * three parts: a header shown only on the first page, a table, and a footer with signature lines
 * and page numbers. The table has one row per student and six day columns, followed by four
 * summary rows. Every cell's status is looked up by GetStatus using a key made from the day and
 * the session number that GetSessionNo derives from the session name. The status is then reduced
 * to a single letter by Normalize, and the summary rows count those letters again per day.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using ObvoTix.Models.Attendance;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvoTix.Services.Attendance.PdfReports
{
    public static class WeeklyAttendanceRegisterPdfService
    {
        /// <summary>
        /// Shared palette: Blue is the accent and header fill, Border outlines most table cells,
        /// and Text is the default font colour set on the page.
        /// </summary>
        private static readonly string Blue = "#1D4ED8";
        private static readonly string Border = "#CBD5E1";
        private static readonly string Text = "#0F172A";

        /// <summary>
        /// Renders the whole register to filePath in one call. The rows list is sorted only in a
        /// copy, but each row object is modified in place before rendering.
        /// </summary>
        public static void Generate(
            string filePath,
            List<WeeklyAttendanceRow> rows,
            string schoolName,
            string academicYear,
            string term,
            string className,
            string stream,
            DateTime weekStartDate,
            string sessionName)
        {
            // This is a global QuestPDF setting, so assigning it here affects every document the
            // process generates afterwards.
            QuestPDF.Settings.License = LicenseType.Community;

            int sessionNo = GetSessionNo(sessionName);

            // Stamps the caller's row objects with the week and session. The table code below
            // passes the date and session number explicitly and does not read these properties
            // back.
            foreach (var r in rows)
            {
                r.WeekStartDate = weekStartDate.Date;
                r.SelectedSessionNo = sessionNo;
            }

            Document.Create(container =>
            {
                container.Page(page =>
                {
                    page.Size(PageSizes.A4);
                    page.Margin(14);
                    page.DefaultTextStyle(x => x.FontFamily("Segoe UI").FontSize(7).FontColor(Text));

                    // The header, table and footer receive the same weekStartDate and session, so
                    // the header's week range and the table's day columns describe the same six
                    // days.
                    page.Header().Element(c =>
                        Header(c, schoolName, academicYear, term, className, stream, weekStartDate, sessionName));

                    page.Content().Element(c =>
                        Table(c, rows, weekStartDate, sessionNo));

                    page.Footer().Column(col =>
                    {
                        col.Item().PaddingTop(10).Row(row =>
                        {
                            row.RelativeItem().Column(x =>
                            {
                                x.Item().LineHorizontal(1).LineColor(Border);
                                x.Item().AlignCenter().Text("Class Teacher")
                                    .FontSize(7)
                                    .FontColor("#475569");
                            });

                            // A fixed 40-point gap separates the two signature lines; the relative
                            // items share the remaining width equally.
                            row.ConstantItem(40);

                            row.RelativeItem().Column(x =>
                            {
                                x.Item().LineHorizontal(1).LineColor(Border);
                                x.Item().AlignCenter().Text("Head Teacher")
                                    .FontSize(7)
                                    .FontColor("#475569");
                            });
                        });

                        // The current page number and the total page count are filled in by
                        // QuestPDF at render time, so the footer reads "Page 2 of 3" on the second
                        // page of a three-page register.
                        col.Item().PaddingTop(8).AlignCenter().Text(t =>
                        {
                            t.Span("Page ").FontSize(7);
                            t.CurrentPageNumber().FontSize(7);
                            t.Span(" of ").FontSize(7);
                            t.TotalPages().FontSize(7);
                        });
                    });
                });
            }).GeneratePdf(filePath);
        }

        /// <summary>
        /// Maps a free-text session name to a number by substring, case-insensitively. The checks
        /// run in order, so a name containing both AFTERNOON and NIGHT yields 2. A null, empty or
        /// unmatched name such as "Morning" falls through to 1.
        /// </summary>
        private static int GetSessionNo(string sessionName)
        {
            string s = (sessionName ?? "").ToUpperInvariant();

            if (s.Contains("AFTERNOON")) return 2;
            if (s.Contains("EVENING")) return 3;
            if (s.Contains("NIGHT")) return 4;

            return 1;
        }

        /// <summary>
        /// The lookup key is the day in yyyy-MM-dd form, a hyphen, then the session number, so an
        /// afternoon entry must be stored under a key ending in "-2". A null Days dictionary or a
        /// missing key gives "", which renders as an empty cell and is counted in no summary row.
        /// </summary>
        private static string GetStatus(WeeklyAttendanceRow row, DateTime date, int sessionNo)
        {
            string key = $"{date:yyyy-MM-dd}-{sessionNo}";

            if (row.Days != null && row.Days.TryGetValue(key, out var v))
            {
                return Normalize(v);
            }

            return "";
        }

        /// <summary>
        /// Accepts either the full word or its letter in any case and with surrounding spaces, so "
        /// present " becomes "P". Any other text becomes "", so unrecognised values are shown blank
        /// rather than printed raw.
        /// </summary>
        private static string Normalize(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return "";

            return value.Trim().ToUpperInvariant() switch
            {
                "PRESENT" or "P" => "P",
                "ABSENT" or "A" => "A",
                "HOLIDAY" or "H" => "H",
                "WEEKEND" or "W" => "W",
                _ => ""
            };
        }

        /// <summary>
        /// The header covers six days, start through start plus five, matching the table's six day
        /// columns.
        /// </summary>
        private static void Header(
            IContainer c,
            string schoolName,
            string academicYear,
            string term,
            string className,
            string stream,
            DateTime weekStartDate,
            string sessionName)
        {
            DateTime weekEnd = weekStartDate.AddDays(5);

            // ShowOnce makes the banner appear on the first page only, while the table header row
            // still repeats on later pages.
            c.ShowOnce().Column(col =>
            {
                col.Item().Border(1).BorderColor("#BFDBFE").Background("#EFF6FF").Padding(10)
                    .Row(row =>
                    {
                        row.RelativeItem().Column(left =>
                        {
                            left.Item().Text(schoolName.ToUpper())
                                .Bold().FontSize(14).FontColor(Blue);

                            left.Item().Text("WEEKLY ATTENDANCE REGISTER")
                                .Bold().FontSize(10).FontColor(Text);

                            left.Item().Text($"Week: {weekStartDate:dd MMM yyyy} - {weekEnd:dd MMM yyyy}")
                                .FontSize(8).FontColor("#334155");
                        });

                        row.ConstantItem(300).Column(right =>
                        {
                            Meta(right, "Academic Year", academicYear);
                            Meta(right, "Term", term);
                            Meta(right, "Class", className);
                            // A blank or whitespace stream is printed as ALL.
                            Meta(right, "Stream", string.IsNullOrWhiteSpace(stream) ? "ALL" : stream);
                            Meta(right, "Session", sessionName);
                        });
                    });

                col.Item().PaddingTop(5).Row(row =>
                {
                    row.RelativeItem()
                        .Text("Use: P = Present, A = Absent, H = Holiday, W = Weekend")
                        .FontSize(7)
                        .Italic()
                        .FontColor("#475569");

                    // The timestamp uses the machine's local clock at render time, not the
                    // attendance week.
                    row.ConstantItem(180)
                        .AlignRight()
                        .Text($"Generated: {DateTime.Now:dd MMM yyyy HH:mm}")
                        .FontSize(7)
                        .FontColor("#64748B");
                });
            });
        }

        /// <summary>
        /// Adds one label/value line, with the label in a fixed 72-point column so that the values
        /// of all meta lines align. A null value prints as empty.
        /// </summary>
        private static void Meta(ColumnDescriptor col, string label, string value)
        {
            col.Item().Row(row =>
            {
                row.ConstantItem(72)
                    .Text(label + ":")
                    .FontSize(7)
                    .Bold()
                    .FontColor("#334155");

                row.RelativeItem()
                    .Text(value ?? "")
                    .FontSize(7)
                    .SemiBold()
                    .FontColor(Blue);
            });
        }

        private static void Table(IContainer c, List<WeeklyAttendanceRow> rows, DateTime weekStartDate, int sessionNo)
        {
            // Sorts a copy by surname, then first name, then student number, so the row numbers
            // follow alphabetical order. The same ordered list feeds the summary rows.
            var orderedRows = rows
                .OrderBy(x => x.LastName)
                .ThenBy(x => x.FirstName)
                .ThenBy(x => x.StudentNumber)
                .ToList();

            c.PaddingTop(6).Table(t =>
            {
                // Column widths: 24 + 76 + 6 × 42 = 352 points are fixed. On A4 (about 595 points
                // wide) with 14-point margins, the name column gets roughly 567 − 352 = 215
                // points.
                t.ColumnsDefinition(cd =>
                {
                    cd.ConstantColumn(24); // #

                    cd.ConstantColumn(76); // STUDENT NO

                    cd.RelativeColumn(2.8f); // NAME

                    for (int i = 0; i < 6; i++)
                        cd.ConstantColumn(42); // MON-SAT
                });

                // QuestPDF repeats table header cells on every page the table spans, so each page
                // shows the day labels.
                t.Header(h =>
                {
                    HeaderCell(h, "#");
                    HeaderCell(h, "STUDENT NO");
                    HeaderCell(h, "STUDENT NAME");

                    for (int i = 0; i < 6; i++)
                    {
                        DateTime d = weekStartDate.AddDays(i);
                        // Each day header has two lines, the short weekday name over the day and
                        // month.
                        HeaderCell(h, $"{d:ddd}\n{d:dd MMM}");
                    }
                });

                int n = 1;

                foreach (var r in orderedRows)
                {
                    // Multiples of 5 are checked first, so row 10 gets the stronger tint rather
                    // than the even-row tint. Other even rows get the light tint, and odd rows are
                    // white.
                    string bg = n % 5 == 0 ? "#EEF4FF" : n % 2 == 0 ? "#F8FBFF" : "#FFFFFF";
                    // The replace collapses the double space left by one empty middle name part,
                    // and Trim removes the trailing space when OtherName is null. For example,
                    // LastName "Doe", FirstName "Jane" and no other name gives "DOE JANE".
                    string fullName = $"{r.LastName} {r.FirstName} {r.OtherName}".Replace("  ", " ").Trim().ToUpperInvariant();

                    // Each student row adds exactly nine cells (number, student number, name, six
                    // days), which matches the nine defined columns so that rows stay aligned.
                    BodyCell(t, n.ToString(), bg, true);
                    BodyCell(t, r.StudentNumber, bg);
                    BodyCell(t, fullName, bg);

                    for (int i = 0; i < 6; i++)
                    {
                        DateTime d = weekStartDate.AddDays(i);
                        StatusCell(t, GetStatus(r, d, sessionNo), bg);
                    }

                    n++;
                }

                // The summary rows go into the same table after the last student, so they share
                // the day columns and appear after the final student row.
                AddDailySummaryRows(t, orderedRows, weekStartDate, sessionNo);
            });
        }
        private static void AddDailySummaryRows(
            TableDescriptor t,
            List<WeeklyAttendanceRow> rows,
            DateTime weekStartDate,
            int sessionNo)
        {
            AddSummaryRow(
                t,
                "PRESENT",
                rows,
                weekStartDate,
                sessionNo,
                "P",
                "#DCFCE7",
                "#166534"
            );

            AddSummaryRow(
                t,
                "ABSENT",
                rows,
                weekStartDate,
                sessionNo,
                "A",
                "#FEE2E2",
                "#991B1B"
            );

            AddTotalRow(t, rows, weekStartDate, sessionNo);

            AddPercentageRow(t, rows, weekStartDate, sessionNo);
        }
        /// <summary>
        /// Adds one row whose label spans the first three columns, followed by a count per day of
        /// students whose normalized status equals statusCode. With no rows, each count is 0.
        /// </summary>
        private static void AddSummaryRow(
    TableDescriptor t,
    string label,
    List<WeeklyAttendanceRow> rows,
    DateTime weekStartDate,
    int sessionNo,
    string statusCode,
    string bg,
    string color)
        {
            SummaryLabelCell(t, label, bg, color);

            for (int i = 0; i < 6; i++)
            {
                DateTime date = weekStartDate.AddDays(i);

                int count = rows.Count(r => GetStatus(r, date, sessionNo) == statusCode);

                t.Cell()
                    .Border(1)
                    .BorderColor(Border)
                    .Background(bg)
                    .MinHeight(16)
                    .AlignCenter()
                    .AlignMiddle()
                    .Text(count.ToString())
                    .FontSize(7)
                    .Bold()
                    .FontColor(color);
            }
        }

        /// <summary>
        /// Counts students with any recognised status on each day, including holidays and weekends.
        /// Blank or unrecognised entries are left out, so the total can be lower than the number of
        /// students.
        /// </summary>
        private static void AddTotalRow(
            TableDescriptor t,
            List<WeeklyAttendanceRow> rows,
            DateTime weekStartDate,
            int sessionNo)
        {
            SummaryLabelCell(t, "TOTAL", "#DBEAFE", Blue);

            for (int i = 0; i < 6; i++)
            {
                DateTime date = weekStartDate.AddDays(i);

                int total = rows.Count(r =>
                {
                    string s = GetStatus(r, date, sessionNo);
                    return s == "P" || s == "A" || s == "H" || s == "W";
                });

                t.Cell()
                    .Border(1)
                    .BorderColor(Border)
                    .Background("#DBEAFE")
                    .MinHeight(16)
                    .AlignCenter()
                    .AlignMiddle()
                    .Text(total.ToString())
                    .FontSize(7)
                    .Bold()
                    .FontColor(Blue);
            }
        }

        /// <summary>
        /// The percentage is present divided by present plus absent; holiday and weekend entries
        /// are excluded. For example, 18 P and 2 A give 18 / 20 × 100 = 90.0%. If a day has neither
        /// P nor A, the result is 0.0% instead of a division by zero.
        /// </summary>
        private static void AddPercentageRow(
            TableDescriptor t,
            List<WeeklyAttendanceRow> rows,
            DateTime weekStartDate,
            int sessionNo)
        {
            SummaryLabelCell(t, "ATTENDANCE %", "#EFF6FF", Blue);

            for (int i = 0; i < 6; i++)
            {
                DateTime date = weekStartDate.AddDays(i);

                int present = rows.Count(r => GetStatus(r, date, sessionNo) == "P");
                int absent = rows.Count(r => GetStatus(r, date, sessionNo) == "A");

                decimal pct = (present + absent) > 0
                    ? (decimal)present / (present + absent) * 100
                    : 0;

                t.Cell()
                    .Border(1)
                    .BorderColor(Border)
                    .Background("#EFF6FF")
                    .MinHeight(16)
                    .AlignCenter()
                    .AlignMiddle()
                    .Text($"{pct:F1}%")
                    .FontSize(7)
                    .Bold()
                    .FontColor(Blue);
            }
        }

        /// <summary>
        /// The three-column span covers the number, student number and name columns, so the label
        /// plus six day cells fill the nine columns of a row.
        /// </summary>
        private static void SummaryLabelCell(
            TableDescriptor t,
            string label,
            string bg,
            string color)
        {
            t.Cell()
                .ColumnSpan(3)
                .Border(1)
                .BorderColor(Border)
                .Background(bg)
                .MinHeight(16)
                .PaddingHorizontal(5)
                .AlignMiddle()
                .Text(label)
                .FontSize(7)
                .Bold()
                .FontColor(color);
        }
        /// <summary>
        /// Styles every table header cell as bold white text on the blue fill. The day headers rely
        /// on the embedded newline to stack their two lines.
        /// </summary>
        private static void HeaderCell(TableCellDescriptor c, string text)
        {
            c.Cell()
                .Border(1)
                .BorderColor("#93C5FD")
                .Background(Blue)
                .PaddingVertical(3)
                .PaddingHorizontal(2)
                .AlignCenter()
                .AlignMiddle()
                .Text(text)
                .Bold()
                .FontSize(7)
                .FontColor(Colors.White);
        }

        /// <summary>
        /// Only the row-number column is centred; the student number and name stay left-aligned. A
        /// null text renders as an empty cell.
        /// </summary>
        private static void BodyCell(TableDescriptor t, string text, string bg, bool center = false)
        {
            var cell = t.Cell()
                .Border(1)
                .BorderColor("#D6E0EA")
                .Background(bg)
                .MinHeight(15)
                .PaddingHorizontal(3)
                .PaddingVertical(1)
                .AlignMiddle();

            if (center)
            {
                cell.AlignCenter()
                    .Text(text ?? "")
                    .FontSize(7)
                    .FontColor(Text);
            }
            else
            {
                cell.Text(text ?? "")
                    .FontSize(7)
                    .FontColor(Text);
            }
        }

        /// <summary>
        /// Colours the cell by status letter. An empty or unrecognised status keeps the row's
        /// stripe colour, so blank days blend into the row.
        /// </summary>
        private static void StatusCell(TableDescriptor t, string status, string bg)
        {
            string statusBg = status switch
            {
                "P" => "#DCFCE7",
                "A" => "#FEE2E2",
                "H" => "#FEF3C7",
                "W" => "#E5E7EB",
                _ => bg
            };

            t.Cell()
                .Border(1)
                .BorderColor(Border)
                .Background(statusBg)
                .MinHeight(15)
                .AlignCenter()
                .AlignMiddle()
                .Text(status ?? "")
                .Bold()
                .FontSize(7)
                .FontColor(Text);
        }
    }
}
