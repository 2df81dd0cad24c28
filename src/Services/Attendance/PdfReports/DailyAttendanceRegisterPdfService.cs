/*
 * Renders an A4 PDF register that lists students with their attendance mark for one session of one
 * day, and writes it straight to a file path. Generate sets the QuestPDF license and builds the
 * page. Header supplies the banner, Table supplies the student grid, and the footer adds signature
 * lines and page numbering. Header fills its details block through Meta. Table builds its cells
 * through HeaderCell, BodyCell and StatusCell, which share one border and sizing style. The
 * sessionNo argument decides which of each row's four session fields is printed.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using ObvoTix.Models.Attendance;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ObvoTix.Services.Attendance.PdfReports
{
    public static class DailyAttendanceRegisterPdfService
    {
        static readonly string Blue = "#1D4ED8";
        static readonly string Border = "#CBD5E1";
        static readonly string Text = "#0F172A";

        public static void Generate(
            string filePath,
            List<AttendanceRegisterRow> rows,
            string schoolName,
            string academicYear,
            string term,
            string className,
            string stream,
            DateTime date,
            string sessionName,
            int sessionNo)
        {
            // QuestPDF expects a license type to be set before a document is generated, so it is
            // set on each call before Document.Create.
            QuestPDF.Settings.License = LicenseType.Community;

            Document.Create(container =>
            {
                container.Page(page =>
                {
                    page.Size(PageSizes.A4);
                    page.Margin(14);
                    page.DefaultTextStyle(x => x.FontFamily("Segoe UI").FontSize(8).FontColor(Text));

                    // Header wraps its content in ShowOnce, so the banner appears only on the
                    // first page, while the footer repeats on every page.
                    page.Header().Element(c => Header(c, schoolName, academicYear, term, className, stream, date, sessionName));

                    page.Content().Element(c => Table(c, rows, sessionNo));

                    page.Footer().Column(col =>
                    {
                        col.Item().PaddingTop(12).Row(row =>
                        {
                            row.RelativeItem().Column(x =>
                            {
                                x.Item().LineHorizontal(1).LineColor(Border);
                                x.Item().AlignCenter().Text("Class Teacher").FontSize(7).FontColor("#475569");
                            });

                            // A fixed 40-point empty item keeps the two signature lines apart, and
                            // the two relative items split the remaining width equally.
                            row.ConstantItem(40);

                            row.RelativeItem().Column(x =>
                            {
                                x.Item().LineHorizontal(1).LineColor(Border);
                                x.Item().AlignCenter().Text("Head Teacher").FontSize(7).FontColor("#475569");
                            });
                        });

                        // CurrentPageNumber and TotalPages are filled in by QuestPDF at layout
                        // time, giving text such as Page 2 of 3.
                        col.Item().PaddingTop(10).AlignCenter().Text(t =>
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

        static void Header(IContainer c, string schoolName, string academicYear, string term, string className, string stream, DateTime date, string sessionName)
        {
            c.ShowOnce().Column(col =>
            {
                col.Item().Border(1).BorderColor("#BFDBFE").Background("#EFF6FF").Padding(12).Row(row =>
                {
                    row.RelativeItem().Column(left =>
                    {
                        // schoolName must be non-null because it is upper-cased here.
                        left.Item().Text(schoolName.ToUpper()).FontSize(16).Bold().FontColor(Blue);
                        left.Item().Text("DAILY ATTENDANCE REGISTER").FontSize(10).Bold();
                        left.Item().Text($"Date: {date:dddd, dd MMM yyyy}").FontSize(8).FontColor("#334155");
                    });

                    row.ConstantItem(260).Column(right =>
                    {
                        Meta(right, "Academic Year", academicYear);
                        Meta(right, "Term", term);
                        Meta(right, "Class", className);
                        // A null, empty or whitespace-only stream is shown as ALL.
                        Meta(right, "Stream", string.IsNullOrWhiteSpace(stream) ? "ALL" : stream);
                        Meta(right, "Session", sessionName);
                    });
                });

                col.Item().PaddingTop(6).Row(row =>
                {
                    row.RelativeItem().Text("Use: P = Present, A = Absent, H = Holiday, W = Weekend").FontSize(7).Italic().FontColor("#475569");
                    // The timestamp comes from the local clock at render time, not from the
                    // register date.
                    row.ConstantItem(180).AlignRight().Text($"Generated: {DateTime.Now:dd MMM yyyy HH:mm}").FontSize(7).FontColor("#64748B");
                });
            });
        }

        /// <summary>
        /// Adds one label and value line, with the label in a fixed 72-point column. A null value
        /// prints as blank text.
        /// </summary>
        static void Meta(ColumnDescriptor col, string label, string? value)
        {
            col.Item().Row(row =>
            {
                row.ConstantItem(72).Text(label + ":").FontSize(8).Bold().FontColor("#334155");
                row.RelativeItem().Text(value ?? "").FontSize(8).SemiBold().FontColor(Blue);
            });
        }

        static void Table(IContainer c, List<AttendanceRegisterRow> rows, int sessionNo)
        {
            c.PaddingTop(8).Table(t =>
            {
                t.ColumnsDefinition(cd =>
                {
                    // The three fixed widths total 164 points (24 + 80 + 60), and the name column
                    // takes all the remaining width.
                    cd.ConstantColumn(24);
                    cd.ConstantColumn(80);
                    cd.RelativeColumn(2.8f);
                    cd.ConstantColumn(60);
                });

                // These four header cells fill the first row. Each student then adds exactly four
                // cells, so the cell calls must stay in step with the column count or values slide
                // into the wrong columns.
                HeaderCell(t, "#");
                HeaderCell(t, "STUDENT NO");
                HeaderCell(t, "STUDENT NAME");
                HeaderCell(t, "STATUS");

                var count = 1;

                // Rows are sorted by last name, then first name, and numbering follows this sorted
                // order rather than the input order.
                foreach (var x in rows
                    .OrderBy(x => x.LastName)
                    .ThenBy(x => x.FirstName))
                {
                    // count starts at 1, so odd-numbered rows get one background and even-numbered
                    // rows the other, which produces the striping.
                    var bg = count % 2 == 0 ? "#F8FBFF" : "#FFFFFF";

                    // Empty or null name parts leave extra spaces. Replace collapses one doubled
                    // space and Trim clears the ends. For example, Last, First and an empty
                    // OtherName give "Last First ", which becomes LAST FIRST.
                    var name = $"{x.LastName} {x.FirstName} {x.OtherName}".Replace("  ", " ").Trim().ToUpper();

                    // sessionNo 1, 2, 3 or 4 picks Morning, Afternoon, Evening or Night. Any other
                    // number, or a null field, prints an empty status.
                    var status = sessionNo switch
                    {
                        1 => x.Morning,
                        2 => x.Afternoon,
                        3 => x.Evening,
                        4 => x.Night,
                        _ => ""
                    } ?? "";

                    BodyCell(t, count.ToString(), bg, true);
                    BodyCell(t, x.StudentNumber, bg);
                    BodyCell(t, name, bg);
                    StatusCell(t, status, bg);

                    count++;
                }
            });
        }

        static void HeaderCell(TableDescriptor t, string text)
        {
            t.Cell().Border(1).BorderColor("#93C5FD").Background(Blue)
                .PaddingVertical(5).PaddingHorizontal(2)
                .AlignCenter().AlignMiddle()
                .Text(text)
                .Bold().FontColor(Colors.White).FontSize(8);
        }

        /// <summary>
        /// Shared body-cell style with a 24-point minimum height so rows stay even. Only the #
        /// column passes center as true.
        /// </summary>
        static void BodyCell(TableDescriptor t, string text, string bg, bool center = false)
        {
            var cell = t.Cell().Border(1).BorderColor("#D6E0EA").Background(bg)
                .MinHeight(24).PaddingHorizontal(4).PaddingVertical(2).AlignMiddle();

            if (center)
                cell.AlignCenter().Text(text ?? "").FontSize(8);
            else
                cell.Text(text ?? "").FontSize(8);
        }

        static void StatusCell(TableDescriptor t, string status, string bg)
        {
            // Codes match case-sensitively: P, A, H and W each get their own fill. An empty or
            // unrecognised status keeps the row's stripe background.
            var c = status switch
            {
                "P" => "#DCFCE7",
                "A" => "#FEE2E2",
                "H" => "#FEF3C7",
                "W" => "#E5E7EB",
                _ => bg
            };

            t.Cell().Border(1).BorderColor("#D6E0EA").Background(c)
                .MinHeight(24).AlignCenter().AlignMiddle()
                .Text(status ?? "")
                .Bold().FontSize(9);
        }
    }
}
