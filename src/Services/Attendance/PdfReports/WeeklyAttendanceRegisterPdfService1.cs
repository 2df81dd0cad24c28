/*
 * Builds a printable A4 weekly attendance register as a PDF that is meant to be filled in by hand.
 * Generate sets the QuestPDF licence, then defines a single page template: the Header helper fills
 * the header slot, the Table helper fills the content, and the footer is built inline. Table sorts
 * the rows by last name and then first name, numbers them, and leaves six blank day cells per
 * student. The column headings for those days are worked out from weekStartDate, and the finished
 * document is written to filePath.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using ObvoTix.Models.Attendance;
using System;
using System.Collections.Generic;
using System.Linq;
using QuestPDFDocument = QuestPDF.Fluent.Document;

namespace ObvoTix.Services.Attendance.PdfReports
{
    public static class WeeklyAttendanceRegisterPdfService1
    {
        /// <summary>
        /// These colours are shared by all the helpers: Blue is used for titles, metadata values
        /// and the header background, and Border outlines the capture cells and the signature
        /// lines.
        /// </summary>
        private static readonly string Blue = "#1D4ED8";
        private static readonly string LightBlue = "#EFF6FF";
        private static readonly string Border = "#CBD5E1";
        private static readonly string Text = "#0F172A";

        public static void Generate(
            string filePath,
            List<WeeklyAttendanceRow> rows,
            string schoolName,
            string academicYear,
            string term,
            string className,
            string stream,
            DateTime weekStartDate,
            string sessionName
        )
        {
            // The licence type is set before Create because QuestPDF needs one before it will
            // generate a document.
            QuestPDF.Settings.License = LicenseType.Community;

            // One page descriptor is enough, since QuestPDF flows the table over as many pages as
            // the rows need and repeats the footer on each of them.
            QuestPDFDocument.Create(container =>
            {
                container.Page(page =>
                {
                    page.Size(PageSizes.A4);
                    page.Margin(14);
                    page.DefaultTextStyle(x => x.FontFamily("Segoe UI").FontSize(8).FontColor(Text));

                    page.Header().Element(c =>
                        Header(c, schoolName, academicYear, term, className, stream, weekStartDate, sessionName)
                    );

                    page.Content().Element(c => Table(c, rows, weekStartDate));

                    // The two signature blocks share the width equally, with a fixed 40-point gap
                    // between them. CurrentPageNumber and TotalPages are resolved after layout, so
                    // they give "Page 2 of 3" style text.
                    page.Footer().Column(col =>
                    {
                        col.Item().PaddingTop(12).Row(row =>
                        {
                            row.RelativeItem().Column(x =>
                            {
                                x.Item().LineHorizontal(1).LineColor(Border);
                                x.Item().AlignCenter().Text("Class Teacher")
                                    .FontSize(7).FontColor("#475569");
                            });
                            row.ConstantItem(40);
                            row.RelativeItem().Column(x =>
                            {
                                x.Item().LineHorizontal(1).LineColor(Border);
                                x.Item().AlignCenter().Text("Head Teacher")
                                    .FontSize(7).FontColor("#475569");
                            });
                        });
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

        // ---------- HEADER ----------
        private static void Header(
            IContainer c,
            string schoolName,
            string academicYear,
            string term,
            string className,
            string stream,
            DateTime weekStartDate,
            string sessionName
        )
        {
            // The closing date is six days after the start, so a start of 01 Mar gives a heading
            // of "01 Mar - 07 Mar".
            DateTime weekEnd = weekStartDate.AddDays(6);

            // ShowOnce keeps this block on the first page only, even though it sits in the page
            // header slot. Later pages begin directly with the table.
            c.ShowOnce().Column(col =>
            {
                col.Item()
                    .Border(1)
                    .BorderColor("#BFDBFE")
                    .Background(LightBlue)
                    .Padding(12)
                    .Row(row =>
                {
                    row.RelativeItem().Column(left =>
                    {
                        left.Item()
                            .Text(schoolName.ToUpper())
                            .FontSize(16)
                            .Bold()
                            .FontColor(Blue);

                        left.Item()
                            .Text("WEEKLY ATTENDANCE REGISTER")
                            .FontSize(10)
                            .Bold()
                            .FontColor(Text);

                        left.Item()
                            .Text($"Week: {weekStartDate:dd MMM yyyy} - {weekEnd:dd MMM yyyy}")
                            .FontSize(8)
                            .FontColor("#334155");
                    });

                    // The metadata column is fixed at 300 points wide, and the school name column
                    // takes whatever width is left.
                    row.ConstantItem(300).Column(right =>
                    {
                        Meta(right, "Academic Year", academicYear);
                        Meta(right, "Term", term);
                        Meta(right, "Class", className);
                        // A null, empty or whitespace-only stream is printed as ALL.
                        Meta(right, "Stream", string.IsNullOrWhiteSpace(stream) ? "ALL" : stream);
                        Meta(right, "Session", sessionName);
                    });
                });

                col.Item().PaddingTop(6).Row(row =>
                {
                    row.RelativeItem()
                        .Text("Use: P = Present, A = Absent, H = Holiday, W = Weekend")
                        .FontSize(7)
                        .Italic()
                        .FontColor("#475569");

                    // The timestamp comes from the local clock at the moment the PDF is generated.
                    row.ConstantItem(180)
                        .AlignRight()
                        .Text($"Generated: {DateTime.Now:dd MMM yyyy HH:mm}")
                        .FontSize(7)
                        .FontColor("#64748B");
                });
            });
        }

        /// <summary>
        /// Each line puts the label in a fixed 72-point column and the value in the rest of the
        /// row. A null value prints as empty text.
        /// </summary>
        private static void Meta(ColumnDescriptor col, string label, string value)
        {
            col.Item().Row(row =>
            {
                row.ConstantItem(72)
                    .Text(label + ":")
                    .FontSize(8)
                    .Bold()
                    .FontColor("#334155");

                row.RelativeItem()
                    .Text(value ?? "")
                    .FontSize(8)
                    .SemiBold()
                    .FontColor(Blue);
            });
        }

        // ---------- TABLE ----------
        private static void Table(
            IContainer c,
            List<WeeklyAttendanceRow> rows,
            DateTime weekStartDate
        )
        {
            // The fixed columns total 24 + 78 + 6 × 42 = 354 points. The name column takes the
            // rest of the page width inside the 14-point margins.
            c.PaddingTop(8).Table(t =>
            {
                t.ColumnsDefinition(cd =>
                {
                    cd.ConstantColumn(24);  // No
                    cd.ConstantColumn(78);  // Student No
                    cd.RelativeColumn(2.8f); // Student Name
                    for (int i = 0; i < 6; i++)
                        cd.ConstantColumn(42); // 6 days
                });

                // A QuestPDF table header repeats on every page. Day headings are weekStartDate
                // plus 0 to 5 days, so a Monday start gives Mon to Sat, each shown as the day name
                // over the date.
                t.Header(h =>
                {
                    HeaderCell(h, "#");
                    HeaderCell(h, "STUDENT NO");
                    HeaderCell(h, "STUDENT NAME");
                    for (int i = 0; i < 6; i++)
                    {
                        var d = weekStartDate.AddDays(i);
                        HeaderCell(h, $"{d:ddd}\n{d:dd MMM}");
                    }
                });

                // The counter is both the printed serial number and the input to row shading, and
                // it follows the sorted order rather than the input order.
                int counter = 1;
                foreach (var r in rows.OrderBy(x => x.LastName).ThenBy(x => x.FirstName))
                {
                    // The multiple-of-five test is checked first. So row 1 is white, rows 2 and 4
                    // get the light tint, row 5 gets the stronger band, and row 10 also gets the
                    // band rather than the even-row tint.
                    string bg = counter % 5 == 0 ? "#EEF4FF"
                              : counter % 2 == 0 ? "#F8FBFF"
                              : "#FFFFFF";

                    // Collapsing a double space removes the gap a missing part leaves behind. For
                    // example, "Doe Jane " with no other name becomes "Doe Jane" after Trim.
                    string fullName = $"{r.LastName} {r.FirstName} {r.OtherName}".Replace("  ", " ").Trim();

                    // Cells fill the table left to right, row by row. Each student must add
                    // exactly nine cells, three here and six capture cells, or every later row
                    // shifts out of its columns.
                    BodyCell(t, counter.ToString(), bg, center: true);
                    BodyCell(t, r.StudentNumber, bg);
                    BodyCell(t, fullName.ToUpper(), bg);

                    // Leave day columns EMPTY for manual marking
                    for (int i = 0; i < 6; i++)
                    {
                        CaptureCell(t, bg);
                    }

                    counter++;
                }
            });
        }

        /// <summary>
        /// White bold text sits on the blue background. The newline in day headings splits them
        /// over two lines.
        /// </summary>
        private static void HeaderCell(TableCellDescriptor c, string text)
        {
            c.Cell()
                .Border(1)
                .BorderColor("#93C5FD")
                .Background(Blue)
                .PaddingVertical(5)
                .PaddingHorizontal(2)
                .AlignCenter()
                .AlignMiddle()
                .Text(text)
                .Bold()
                .FontSize(8)
                .FontColor(Colors.White);
        }

        /// <summary>
        /// MinHeight 26 sets the least row height. Only the serial-number column is centred, and
        /// null text prints as empty.
        /// </summary>
        private static void BodyCell(TableDescriptor t, string text, string bg, bool center = false)
        {
            var cell = t.Cell()
                .Border(1)
                .BorderColor("#D6E0EA")
                .Background(bg)
                .MinHeight(26)
                .PaddingVertical(4)
                .PaddingHorizontal(2)
                .AlignMiddle();

            if (center)
                cell.AlignCenter().Text(text ?? "")
                    .FontSize(8)
                    .FontColor(Text);
            else
                cell.Text(text ?? "")
                    .FontSize(8)
                    .FontColor(Text);
        }

        // Empty capture cell (no text, filled in manually)
        private static void CaptureCell(TableDescriptor t, string bg)
        {
            // The capture cell's MinHeight of 22 is below the body cells' 26, but a row takes its
            // tallest cell, so the handwriting space still follows the 26-point minimum.
            t.Cell()
                .Border(1)
                .BorderColor(Border)
                .Background(bg)
                .MinHeight(22)
                .PaddingTop(8) // Give space to write in pen
                .AlignCenter()
                .AlignMiddle()
                .Text(""); // Completely empty - no P or A
        }
    }
}
