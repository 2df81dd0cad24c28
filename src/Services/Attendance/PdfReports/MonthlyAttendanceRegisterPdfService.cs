/*
 * Renders a monthly attendance register as a landscape A4 PDF with QuestPDF, one row per student
 * and one column per calendar day. Generate works out the number of days in the month and builds a
 * single page definition: Header fills the header slot, Table fills the content, and an inline
 * block fills the footer with signature lines and page numbers. Table groups the flat attendance
 * rows by student and reduces each student's entries to one status letter per day. It then emits
 * cells strictly left to right through HeaderCell, BodyCell and StatusCell. The column definitions
 * and the cells emitted per row both depend on daysInMonth, so the two must stay in step.
 */
using ObvoTix.Models.Reports;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace ObvoTix.Services.Attendance.PdfReports
{
    public static class MonthlyAttendanceRegisterPdfService
    {
        private static readonly string Blue = "#1D4ED8";
        private static readonly string Border = "#CBD5E1";
        private static readonly string Text = "#0F172A";

        public static void Generate(
            string filePath,
            List<MonthlyAttendanceReportItem> rows,
            string schoolName,
            string academicYear,
            string term,
            string className,
            string stream,
            DateTime monthStartDate,
            string sessionName)
        {
            // The license is a process-wide static setting and has to be set before GeneratePdf
            // runs.
            QuestPDF.Settings.License = LicenseType.Community;

            // Only the year and month of monthStartDate matter here, so February 2024 gives 29 day
            // columns and July gives 31.
            int daysInMonth = DateTime.DaysInMonth(monthStartDate.Year, monthStartDate.Month);

            Document.Create(container =>
            {
                container.Page(page =>
                {
                    // Landscape leaves room for a 31-day month. Usable width is 842 minus 28
                    // points of margin, which is 814. The fixed columns take 22 + 70 + 31×18 + 28
                    // + 28 + 30 = 736 points, leaving 78 for the name column.
                    page.Size(PageSizes.A4.Landscape());
                    page.Margin(14);
                    page.DefaultTextStyle(x => x.FontFamily("Segoe UI").FontSize(7).FontColor(Text));

                    page.Header().Element(c =>
                        Header(c, schoolName, academicYear, term, className, stream, monthStartDate, sessionName));

                    page.Content().Element(c =>
                        Table(c, rows, monthStartDate, daysInMonth));

                    // The footer repeats on every page, and QuestPDF fills in the page number and
                    // total pages at render time.
                    page.Footer().Column(col =>
                    {
                        col.Item().PaddingTop(10).Row(row =>
                        {
                            row.RelativeItem(1).Column(x =>
                            {
                                x.Item().LineHorizontal(1).LineColor(Border);
                                x.Item().AlignCenter().Text("Class Teacher").FontSize(7).FontColor("#475569");
                            });
                            // A fixed 40-point gap separates the two signature lines, which share
                            // the remaining width equally.
                            row.ConstantItem(40);
                            row.RelativeItem(1).Column(x =>
                            {
                                x.Item().LineHorizontal(1).LineColor(Border);
                                x.Item().AlignCenter().Text("Head Teacher").FontSize(7).FontColor("#475569");
                            });
                        });

                        col.Item().AlignCenter().PaddingTop(8).Text(t =>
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

        private static void Header(
            IContainer c,
            string schoolName,
            string academicYear,
            string term,
            string className,
            string stream,
            DateTime monthStartDate,
            string sessionName)
        {
            // The header slot is repeated on each page, but ShowOnce limits the banner and legend
            // to the first page.
            c.ShowOnce().Column(col =>
            {
                col.Item().Border(1).BorderColor("#BFDBFE").Background("#EFF6FF").Padding(10)
                    .Row(row =>
                    {
                        row.RelativeItem(1).Column(left =>
                        {
                            left.Item().Text(schoolName.ToUpper()).FontSize(15).Bold().FontColor(Blue);
                            left.Item().Text("MONTHLY ATTENDANCE REGISTER").FontSize(10).Bold().FontColor(Text);
                            left.Item().Text($"Month: {monthStartDate:MMMM yyyy}").FontSize(8).FontColor("#334155");
                        });

                        row.ConstantItem(270).Column(right =>
                        {
                            Meta(right, "Academic Year", academicYear);
                            Meta(right, "Term", term);
                            Meta(right, "Class", className);
                            // A blank or whitespace stream is printed as ALL.
                            Meta(right, "Stream", string.IsNullOrWhiteSpace(stream) ? "ALL" : stream);
                            Meta(right, "Session", sessionName);
                        });
                    });

                col.Item().PaddingTop(5)
                    .Row(row =>
                    {
                        row.RelativeItem(1).Text("Use: P = Present, A = Absent, H = Holiday, W = Weekend")
                            .FontSize(7).Italic().FontColor("#475569");

                        // The timestamp uses the local clock of the machine generating the PDF.
                        row.ConstantItem(190).AlignRight()
                            .Text($"Generated: {DateTime.Now:dd MMM yyyy HH:mm}").FontSize(7).FontColor("#64748B");
                    });
            });
        }

        /// <summary>
        /// The label takes a fixed 78 points and the value fills the rest of the 270-point metadata
        /// column. A null value prints as an empty string.
        /// </summary>
        private static void Meta(ColumnDescriptor col, string label, string value)
        {
            col.Item().Row(row =>
            {
                row.ConstantItem(78).Text(label + ":").FontSize(7).Bold().FontColor("#334155");
                row.RelativeItem(1).Text(value ?? "").FontSize(7).SemiBold().FontColor(Blue);
            });
        }

        private static void Table(
            IContainer c,
            List<MonthlyAttendanceReportItem> rows,
            DateTime monthStartDate,
            int daysInMonth)
        {
            // The anonymous-type key compares both the student number and the display name, so
            // rows with the same number but different names become separate register rows. When
            // FullName is blank, the name is built as last, first, other. For example, "Okello",
            // "Ann" and a null OtherName give "Okello Ann " and then "Okello Ann" after Trim.
            // Students are ordered by that name.
            var students = rows
                .GroupBy(x => new
                {
                    x.StudentNumber,
                    FullName = string.IsNullOrWhiteSpace(x.FullName)
                        ? $"{x.LastName} {x.FirstName} {x.OtherName}".Replace("  ", " ").Trim()
                        : x.FullName
                })
                .OrderBy(x => x.Key.FullName)
                .ToList();

            // Cells fill the columns left to right and wrap to a new row when the row is full, so
            // every student must emit exactly 6 + daysInMonth cells. The headings are ordinary
            // cells, not part of the table's header section.
            c.PaddingTop(8).Table(t =>
            {
                t.ColumnsDefinition(cd =>
                {
                    cd.ConstantColumn(22); // #
                    cd.ConstantColumn(70); // no
                    cd.RelativeColumn(2.4f); // name

                    // One 18-point column per day, so the count matches the day loops below.
                    for (int i = 1; i <= daysInMonth; i++)
                    {
                        cd.ConstantColumn(18);
                    }

                    cd.ConstantColumn(28); // P
                    cd.ConstantColumn(28); // A
                    cd.ConstantColumn(30); // %
                });

                HeaderCell(t, "#");
                HeaderCell(t, "STUDENT NO");
                HeaderCell(t, "STUDENT NAME");

                for (int d = 1; d <= daysInMonth; d++)
                    HeaderCell(t, d.ToString());

                HeaderCell(t, "P");
                HeaderCell(t, "A");
                HeaderCell(t, "%");

                int sn = 1;

                foreach (var student in students)
                {
                    // Odd serial numbers get white rows and even ones get light blue.
                    string bg = sn % 2 == 0 ? "#F8FBFF" : "#FFFFFF";

                    // Rows without a date are skipped, and several rows on the same day collapse
                    // to one letter by priority A, then H, then P, then W. For example, a day with
                    // both P and A shows A. Codes are compared case-sensitively, and any other
                    // code gives an empty status.
                    var dayStatus = student
                        .Where(x => x.AttendanceDate.HasValue)
                        .GroupBy(x => x.AttendanceDate!.Value.Day)
                        .ToDictionary(g => g.Key, g =>
                        {
                            var statuses = g.Select(x => x.AttendanceStatus).ToList();

                            if (statuses.Contains("A")) return "A";
                            if (statuses.Contains("H")) return "H";
                            if (statuses.Contains("P")) return "P";
                            if (statuses.Contains("W")) return "W";

                            return "";
                        });

                    // The percentage uses only present and absent days, so holidays and weekends
                    // do not lower it. For example, 18 P, 2 A and 4 W give 18 / 20 × 100 = 90. A
                    // student with no P or A marks gets 0.
                    int presentDays = dayStatus.Values.Count(x => x == "P");
                    int absentDays = dayStatus.Values.Count(x => x == "A");
                    int totalMarked = dayStatus.Values.Count(x => x == "P" || x == "A");

                    decimal percentage = totalMarked > 0
                        ? ((decimal)presentDays / totalMarked) * 100
                        : 0;

                    BodyCell(t, sn.ToString(), bg, center: true);
                    BodyCell(t, student.Key.StudentNumber, bg);
                    BodyCell(t, student.Key.FullName.ToUpper(), bg);

                    for (int d = 1; d <= daysInMonth; d++)
                    {
                        // Days with no record still emit a blank cell so the row keeps its column
                        // alignment.
                        string status = dayStatus.ContainsKey(d) ? dayStatus[d] : "";
                        StatusCell(t, status, bg);
                    }

                    BodyCell(t, presentDays.ToString(), bg, center: true);
                    BodyCell(t, absentDays.ToString(), bg, center: true);
                    // F0 prints a whole number, so 2 of 3 days present (66.66…) shows as 67.
                    BodyCell(t, $"{percentage:F0}", bg, center: true);

                    sn++;
                }
            });
        }

        /// <summary>
        /// Headings are drawn as bold white text on the blue fill, in the same 6.5-point size as
        /// the body cells.
        /// </summary>
        private static void HeaderCell(TableDescriptor t, string text)
        {
            t.Cell()
                .Border(1)
                .BorderColor("#93C5FD")
                .Background(Blue)
                .PaddingVertical(4)
                .PaddingHorizontal(1)
                .AlignCenter()
                .AlignMiddle()
                .Text(text)
                .FontSize(6.5f)
                .Bold()
                .FontColor(Colors.White);
        }

        /// <summary>
        /// MinHeight 20 matches StatusCell so every cell in a student row has the same height. Text
        /// is left-aligned unless center is set, and null text prints as empty.
        /// </summary>
        private static void BodyCell(TableDescriptor t, string text, string bg, bool center = false)
        {
            var cell = t.Cell()
                .Border(1)
                .BorderColor("#D6E0EA")
                .Background(bg)
                .MinHeight(20)
                .PaddingVertical(3)
                .PaddingHorizontal(1)
                .AlignMiddle();

            if (center)
                cell.AlignCenter().Text(text ?? "").FontSize(6.5f).FontColor(Text);
            else
                cell.Text(text ?? "").FontSize(6.5f).FontColor(Text);
        }

        /// <summary>
        /// Each known letter gets its own fill colour. An empty or unrecognised status falls back
        /// to the row's stripe colour.
        /// </summary>
        private static void StatusCell(TableDescriptor t, string status, string bg)
        {
            string cellBg = status switch
            {
                "P" => "#DCFCE7",
                "A" => "#FEE2E2",
                "H" => "#FEF3C7",
                "W" => "#E5E7EB",
                _ => bg
            };

            t.Cell()
                .Border(1)
                .BorderColor("#D6E0EA")
                .Background(cellBg)
                .MinHeight(20)
                .AlignCenter()
                .AlignMiddle()
                .Text(status ?? "")
                .FontSize(6.5f)
                .Bold()
                .FontColor(Text);
        }
    }
}
