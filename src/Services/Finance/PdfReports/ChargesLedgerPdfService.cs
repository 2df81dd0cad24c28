/*
 * Renders a class's school-fee charges as an A4 PDF ledger written to a file path, using
 * QuestPDF's fluent layout API. GenerateGrouped computes the overall charge and student totals
 * once and passes them, with the student list, to the header composer and the per-student table
 * composer. The header appears only on the first page and holds the school details, the report
 * filters and a summary card. The summary card groups every charge by fee type and section. The
 * body draws one bordered box per student listing that student's charges. Shared helpers format
 * money and sections and draw header and body cells.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using System.Linq;
using System;
using System.Collections.Generic;

namespace ObvoTix.Services.Finance.PdfReports
{
    /// <summary>
    /// Stateless static composer; colours are shared hex constants and every method works only on
    /// the containers and data passed to it.
    /// </summary>
    public static class ChargesLedgerPdfService
    {
        /// <summary>
        /// Main brand colour used for titles, header backgrounds, footer rule and student totals.
        /// </summary>
        const string Primary = "#073B73";
        /// <summary>
        /// Light rule colour for student boxes, body-cell bottom borders and the summary card
        /// divider.
        /// </summary>
        const string Border = "#D9E2EC";

        /// <summary>
        /// Writes the PDF to filePath. The year, term, className and section values only label the
        /// header; they do not filter students, which are printed in list order.
        /// </summary>
        public static void GenerateGrouped(
            string filePath,
            List<StudentGroupedChargesPrintDTO> students,
            string year,
            string term,
            string className,
            string section)
        {
            // Sets the library-wide license type on the static settings before the document is
            // composed; the setting applies to the whole process, not just this report.
            QuestPDF.Settings.License = QuestPDF.Infrastructure.LicenseType.Community;

            // A null list becomes empty, so the totals are 0 and 0 and the content area has no
            // student boxes, but the header, summary card and footer still render.
            if (students == null)
                students = new List<StudentGroupedChargesPrintDTO>();

            // Grand total across all students, e.g. two students with charges 500+300 and 200 give
            // 1000. Computed once here and handed to the header so the summary card does not
            // recompute it.
            var totalCharges = students.Sum(x =>
                x.Charges.Sum(c => c.Amount)
            );

            // Counts list entries, not distinct student numbers, so a repeated student would be
            // counted twice here, unlike the per-group counts in the summary card.
            var totalStudents = students.Count;

            Document.Create(container =>
            {
                container.Page(page =>
                {
                    page.Size(PageSizes.A4);
                    page.Margin(22);
                    // Default 7pt Arial applies to all text unless a cell overrides the size, as
                    // many do.
                    page.DefaultTextStyle(x => x.FontSize(7).FontFamily("Arial"));

                    // ShowOnce limits the header, and with it the summary card, to the first page;
                    // later pages start directly with student boxes.
                    page.Header().ShowOnce().Element(c =>
                        ComposeHeader(c, year, term, className, section, totalCharges, totalStudents, students));

                    // The student boxes flow through the content area and break across as many
                    // pages as needed.
                    page.Content().PaddingTop(8).Element(c => ComposeGroupedTable(c, students));

                    // The footer repeats on every page, with a product label on the left and a
                    // page counter on the right.
                    page.Footer().PaddingTop(8).BorderTop(1).BorderColor(Primary).Row(row =>
                    {
                        row.RelativeItem()
                            .Text("SchoolEasy Finance System")
                            .FontSize(7)
                            .Italic()
                            .FontColor(Primary);

                        row.RelativeItem()
                            .AlignRight()
                            .Text(t =>
                            {
                                // CurrentPageNumber and TotalPages are placeholders the library
                                // fills during layout, giving e.g. "Page 2 of 5".
                                t.Span("Page ").FontSize(8).SemiBold();
                                t.CurrentPageNumber().FontSize(8).SemiBold();
                                t.Span(" of ").FontSize(8).SemiBold();
                                t.TotalPages().FontSize(8).SemiBold();
                            });
                    });
                });
            })
            .GeneratePdf(filePath);
        }

        /// <summary>
        /// Builds a two-column header, with institution details on the left and report title and
        /// filters on the right. Below them it draws a rule, then the merged summary card.
        /// </summary>
        static void ComposeHeader(
            IContainer container,
            string year,
            string term,
            string className,
            string section,
            decimal totalCharges,
            int totalStudents,
            List<StudentGroupedChargesPrintDTO> students)
        {
            container.Column(col =>
            {
                col.Item().Row(row =>
                {
                    row.RelativeItem().Column(c =>
                    {
                        c.Item()
                            .Text("MAPLEWOOD ACADEMY")
                            .FontSize(18)
                            .Bold()
                            .FontColor(Primary);

                        c.Item()
                            .Text("Excellence in Learning, Integrity in Character")
                            .FontSize(9)
                            .Italic();

                        // Institution address and contact lines are fixed literals, not
                        // parameters.
                        c.Item()
                            .PaddingTop(5)
                            .Text("Sample Town")
                            .FontSize(7);

                        c.Item()
                            .Text("+000 000 000 001  |  +000 000 000 002")
                            .FontSize(7);

                        c.Item()
                            .Text("info@school.example  |  www.school.example")
                            .FontSize(7);
                    });

                    row.RelativeItem().AlignRight().Column(c =>
                    {
                        c.Item()
                            .Text("SCHOOL FEES CHARGES LEDGER")
                            .FontSize(16)
                            .Bold()
                            .FontColor(Primary);

                        // Labels are padded with spaces to line up values, which only lines up
                        // roughly because Arial is proportional.
                        c.Item()
                            .PaddingTop(8)
                            .Text("ACADEMIC YEAR:   " + year)
                            .FontSize(8);

                        c.Item()
                            .Text("TERM:            " + term)
                            .FontSize(8);

                        c.Item()
                            .Text("CLASS:           " + className)
                            .FontSize(8);

                        // Blank sections print as "BOARDING & DAY"; otherwise the value is trimmed
                        // and upper-cased, and no abbreviation is applied here, unlike the tables.
                        c.Item()
                            .Text("SECTION:         " + FormatSection(section))
                            .FontSize(8);
                    });
                });

                col.Item()
                   .PaddingVertical(10)
                   .LineHorizontal(1.5f)
                   .LineColor(Primary);

                // The totals are passed in rather than derived from students, so the card shows
                // whatever GenerateGrouped computed.
                col.Item().Element(c =>
                    ComposeMergedSummaryCard(c, students, totalCharges, totalStudents));
            });
        }

        /// <summary>
        /// Draws the totals row and a fee-type-by-section breakdown table for all charges of all
        /// students.
        /// </summary>
        static void ComposeMergedSummaryCard(
            IContainer container,
            List<StudentGroupedChargesPrintDTO> students,
            decimal totalCharges,
            int totalStudents)
        {
            // Flattens every charge to (fee type, section, student number, amount) and normalises
            // names so " tuition " and "TUITION" merge. Blank fee names become "UNSPECIFIED" and
            // blank sections "N/A". The section comes from the student, not the charge. Each group
            // sums amounts and counts distinct student numbers. Example: one DAY student with
            // TUITION 500 and "tuition" 300, and another DAY student with TUITION 200, give one
            // row TUITION / DAY / 1,000 / 2. Rows sort by fee type, then section.
            var summary =
                students
                    .SelectMany(s =>
                        s.Charges.Select(c => new
                        {
                            FeeType =
                                string.IsNullOrWhiteSpace(c.FeeName)
                                    ? "UNSPECIFIED"
                                    : c.FeeName.Trim().ToUpperInvariant(),

                            Section =
                                string.IsNullOrWhiteSpace(s.Section)
                                    ? "N/A"
                                    : s.Section.Trim().ToUpperInvariant(),

                            s.StudentNumber,
                            c.Amount
                        })
                    )
                    .GroupBy(x => new
                    {
                        x.FeeType,
                        x.Section
                    })
                    .Select(g => new
                    {
                        g.Key.FeeType,
                        g.Key.Section,
                        Total = g.Sum(x => x.Amount),
                        Students =
                            g.Select(x => x.StudentNumber)
                             .Distinct()
                             .Count()
                    })
                    .OrderBy(x => x.FeeType)
                    .ThenBy(x => x.Section)
                    .ToList();

            container
                .Border(1)
                .BorderColor("#C7D2FE")
                .Background("#F8FAFF")
                .Padding(8)
                .Column(col =>
                {
                    // Two equal-width columns show the grand total and the student count in large
                    // coloured text.
                    col.Item().Row(row =>
                    {
                        row.RelativeItem().Column(c =>
                        {
                            c.Item()
                                .Text("TOTAL CHARGES")
                                .FontSize(7)
                                .Bold()
                                .FontColor("#1D4ED8");

                            c.Item()
                                .Text(Money(totalCharges))
                                .FontSize(16)
                                .Bold()
                                .FontColor("#1D4ED8");
                        });

                        row.RelativeItem().Column(c =>
                        {
                            c.Item()
                                .Text("TOTAL STUDENTS")
                                .FontSize(7)
                                .Bold()
                                .FontColor("#4C1D95");

                            c.Item()
                                .Text(totalStudents.ToString("N0"))
                                .FontSize(16)
                                .Bold()
                                .FontColor("#4C1D95");
                        });
                    });

                    col.Item()
                       .PaddingTop(6)
                       .LineHorizontal(0.6f)
                       .LineColor(Border);

                    // Four columns: a flexible fee-type column and three fixed columns of 45, 75
                    // and 55 points.
                    col.Item().PaddingTop(5).Table(table =>
                    {
                        table.ColumnsDefinition(columns =>
                        {
                            columns.RelativeColumn(1.4f);
                            columns.ConstantColumn(45);
                            columns.ConstantColumn(75);
                            columns.ConstantColumn(55);
                        });

                        // Header cells are placed left to right, so their order must match the
                        // column definitions and the per-row cell order below.
                        table.Header(header =>
                        {
                            SmallHeader(header, "Fee Type");
                            SmallHeader(header, "Section", center: true);
                            SmallHeader(header, "Charges", right: true);
                            SmallHeader(header, "Students", right: true);
                        });

                        // Each summary entry adds exactly four cells, completing one table row;
                        // adding or removing a cell here would shift every later value into the
                        // wrong column.
                        foreach (var x in summary)
                        {
                            table.Cell()
                                .PaddingVertical(2)
                                .Text(x.FeeType)
                                .FontSize(7)
                                .SemiBold();

                            // The section is already upper-cased, so AbbrevSection only maps the
                            // combined forms to "B/D"; "N/A" passes through unchanged.
                            table.Cell()
                                .PaddingVertical(2)
                                .AlignCenter()
                                .Text(AbbrevSection(x.Section))
                                .FontSize(7);

                            table.Cell()
                                .PaddingVertical(2)
                                .AlignRight()
                                .Text(Money(x.Total))
                                .FontSize(7)
                                .Bold();

                            table.Cell()
                                .PaddingVertical(2)
                                .AlignRight()
                                .Text(x.Students.ToString("N0"))
                                .FontSize(7)
                                .Bold();
                        }
                    });
                });
        }
        /// <summary>
        /// Small pale-blue header cell for the summary table. If both flags are set, right
        /// alignment wins because it is checked first.
        /// </summary>
        static void SmallHeader(
    TableCellDescriptor header,
    string text,
    bool center = false,
    bool right = false)
        {
            header.Cell()
                .Background("#EAF2FF")
                .PaddingVertical(4)
                .PaddingHorizontal(4)
                .Element(c =>
                {
                    if (right)
                        c.AlignRight().Text(text).FontSize(6).Bold().FontColor(Primary);
                    else if (center)
                        c.AlignCenter().Text(text).FontSize(6).Bold().FontColor(Primary);
                    else
                        c.Text(text).FontSize(6).Bold().FontColor(Primary);
                });
        }

        /// <summary>
        /// Draws one bordered box per student. Each box has a banner row with number, name, student
        /// number, section, payment code and expected total, followed by a three-column table of
        /// that student's charges.
        /// </summary>
        static void ComposeGroupedTable(
            IContainer container,
            List<StudentGroupedChargesPrintDTO> students)
        {
            container.Column(col =>
            {
                foreach (var student in students)
                {
                    col.Item()
                        .PaddingBottom(7)
                        .Border(1)
                        .BorderColor(Border)
                        .Column(box =>
                        {
                            box.Item()
                                .Background("#EFF6FF")
                                .Padding(6)
                                .Row(row =>
                                {
                                    // The banner uses fixed widths of 25, 35, 75 and 80 points.
                                    // The remaining width is split 2:1 between name and student
                                    // number.
                                    row.ConstantItem(25)
                                        .Text(student.RowNum.ToString())
                                        .Bold()
                                        .FontColor(Primary);

                                    row.RelativeItem(2)
                                        .Text(student.StudentName)
                                        .Bold()
                                        .FontColor(Primary);

                                    row.RelativeItem(1)
                                        .Text(student.StudentNumber)
                                        .FontSize(7);

                                    row.ConstantItem(35)
                                        .AlignCenter()
                                        .Text(AbbrevSection(student.Section))
                                        .FontSize(7)
                                        .Bold();

                                    row.ConstantItem(75)
                                        .Text(student.PaymentCode)
                                        .FontSize(7);

                                    // The banner shows the DTO's TotalExpected value, while the
                                    // closing row of the table recomputes the sum from the listed
                                    // charges; the two figures can differ.
                                    row.ConstantItem(80)
                                        .AlignRight()
                                        .Text(Money(student.TotalExpected))
                                        .Bold()
                                        .FontColor(Primary);
                                });

                            // Fee type is fixed at 100pt, description takes the remaining width,
                            // and amount is fixed at 80pt.
                            box.Item().Table(table =>
                            {
                                table.ColumnsDefinition(columns =>
                                {
                                    columns.ConstantColumn(100);
                                    columns.RelativeColumn();
                                    columns.ConstantColumn(80);
                                });

                                // Because the header is declared via table.Header, it is repeated
                                // if a student's table breaks onto another page.
                                table.Header(header =>
                                {
                                    HeaderCell(header, "Fee Type");
                                    HeaderCell(header, "Description");
                                    HeaderCell(header, "Amount", right: true);
                                });

                                // Three cells per charge form one row; fee name and description
                                // are printed as given, without the normalisation used in the
                                // summary.
                                foreach (var c in student.Charges)
                                {
                                    BodyCell(table, c.FeeName);
                                    BodyCell(table, c.Description);
                                    BodyCell(table, Money(c.Amount), right: true);
                                }

                                // The label spans the first two columns, so with the amount cell
                                // it fills exactly the three-column row.
                                table.Cell()
                                    .ColumnSpan(2)
                                    .Background("#F8FAFC")
                                    .Padding(5)
                                    .AlignRight()
                                    .Text("STUDENT TOTAL")
                                    .FontSize(7)
                                    .Bold();

                                // The per-student total sums the printed charge amounts, e.g. 500
                                // and 300 give "800".
                                table.Cell()
                                    .Background("#F8FAFC")
                                    .Padding(5)
                                    .AlignRight()
                                    .Text(Money(student.Charges.Sum(x => x.Amount)))
                                    .FontSize(7)
                                    .Bold()
                                    .FontColor(Primary);
                            });
                        });
                }
            });
        }

        /// <summary>
        /// Dark header cell with white text for student charge tables; right alignment takes
        /// precedence over center when both are true.
        /// </summary>
        static void HeaderCell(
            TableCellDescriptor header,
            string text,
            bool center = false,
            bool right = false)
        {
            header.Cell()
                .Background(Primary)
                .PaddingVertical(6)
                .PaddingHorizontal(4)
                .AlignMiddle()
                .Element(c =>
                {
                    if (right)
                        c.AlignRight().Text(text).FontColor(Colors.White).Bold().FontSize(7);
                    else if (center)
                        c.AlignCenter().Text(text).FontColor(Colors.White).Bold().FontSize(7);
                    else
                        c.Text(text).FontColor(Colors.White).Bold().FontSize(7);
                });
        }

        /// <summary>
        /// Body cell with a thin bottom rule. Null text is drawn as an empty string so missing fee
        /// names or descriptions leave a blank cell.
        /// </summary>
        static void BodyCell(
            TableDescriptor table,
            string text,
            bool center = false,
            bool right = false)
        {
            table.Cell()
                .BorderBottom(0.5f)
                .BorderColor(Border)
                .PaddingVertical(4)
                .PaddingHorizontal(4)
                .AlignMiddle()
                .Element(c =>
                {
                    if (right)
                        c.AlignRight().Text(text ?? "").FontSize(7);
                    else if (center)
                        c.AlignCenter().Text(text ?? "").FontSize(7);
                    else
                        c.Text(text ?? "").FontSize(7);
                });
        }

        /// <summary>
        /// Coloured box with a title over a money figure formatted through Money.
        /// </summary>
        static void SummaryBox(
            IContainer container,
            string title,
            decimal value,
            string bg,
            string color)
        {
            container
                .Background(bg)
                .Border(0.8f)
                .BorderColor("#C7D2FE")
                .Padding(8)
                .Column(c =>
                {
                    c.Item().Text(title).FontSize(7).Bold().FontColor(color);
                    c.Item().Text(Money(value)).FontSize(15).Bold().FontColor(color);
                });
        }

        /// <summary>
        /// Overload for whole counts, formatted with group separators via "N0" and given a lavender
        /// border instead of the money box's blue.
        /// </summary>
        static void SummaryBox(
            IContainer container,
            string title,
            int value,
            string bg,
            string color)
        {
            container
                .Background(bg)
                .Border(0.8f)
                .BorderColor("#DDD6FE")
                .Padding(8)
                .Column(c =>
                {
                    c.Item().Text(title).FontSize(7).Bold().FontColor(color);
                    c.Item().Text(value.ToString("N0")).FontSize(15).Bold().FontColor(color);
                });
        }

        /// <summary>
        /// The "#,##0" pattern drops decimals by rounding to whole units and inserts the current
        /// culture's group separator. Under en-US, 1234567.4 becomes "1,234,567" and 0 becomes "0".
        /// </summary>
        static string Money(decimal value)
        {
            return value.ToString("#,##0");
        }

        /// <summary>
        /// Null becomes an empty string. Input is trimmed and upper-cased before matching, so " day
        /// &amp; boarding " yields "B/D", and any unmatched value, such as "N/A", is returned in
        /// its normalised form.
        /// </summary>
        static string AbbrevSection(string section)
        {
            var s = (section ?? "").Trim().ToUpperInvariant();

            return s switch
            {
                "BOARDING" => "BOARDING",
                "DAY" => "DAY",
                "BOARDING & DAY" => "B/D",
                "DAY & BOARDING" => "B/D",
                _ => s
            };
        }

        /// <summary>
        /// Used only by the header; a null, empty or whitespace section reads as the combined
        /// "BOARDING &amp; DAY".
        /// </summary>
        static string FormatSection(string section)
        {
            if (!string.IsNullOrWhiteSpace(section))
                return section.Trim().ToUpperInvariant();

            return "BOARDING & DAY";
        }
    }
}
