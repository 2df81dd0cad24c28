/*
 * Turns help-page HTML into an A4 PDF in two passes. ParseHtmlToPlainText first reduces the HTML
 * to a HelpContent tree, using regex and prefix checks on each tag-stripped line. SaveHtmlToPdf
 * then lays that tree out with QuestPDF: ComposeHeader draws the header, ComposeContent draws the
 * body, and the footer carries page numbers. A line's type comes from markdown-like prefixes in
 * its plain text: "##" starts a section, "###" a subheading, "|" a table row, "-" or "*" a bullet,
 * and a leading digit a numbered item. HelpContent, HelpSection and HelpItem are plain holders
 * that the parser fills and the composer reads.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows;

namespace ObvoTix.Helpers
{
    public class PrintHelper
    {
        /// <summary>
        /// Converts HTML content to PDF using QuestPDF.
        /// </summary>
        public void SaveHtmlToPdf(string htmlContent, string filePath)
        {
            // QuestPDF requires a license type before any document is generated, so it is set on
            // every call rather than relying on startup code.
            QuestPDF.Settings.License = LicenseType.Community;

            // Parsing runs before layout so the header title and the body share one HelpContent
            // instance.
            var content = ParseHtmlToPlainText(htmlContent);

            Document.Create(container =>
            {
                container.Page(page =>
                {
                    page.Size(PageSizes.A4);
                    page.Margin(40);
                    page.DefaultTextStyle(x => x.FontSize(11).FontColor(Colors.Black));

                    // The header title is the h1 text if one was found, otherwise the <title>
                    // text, otherwise "Help".
                    page.Header()
                        .Element(c => ComposeHeader(c, content.Title));

                    page.Content()
                        .Padding(20)
                        .Element(c => ComposeContent(c, content));

                    // CurrentPageNumber and TotalPages are filled in by QuestPDF at render time,
                    // giving for example "Page 2 of 5".
                    page.Footer()
                        .AlignCenter()
                        .Text(x =>
                        {
                            x.Span("Page ").FontSize(9).FontColor(Colors.Grey.Medium);
                            x.CurrentPageNumber().FontSize(9).FontColor(Colors.Grey.Medium);
                            x.Span(" of ").FontSize(9).FontColor(Colors.Grey.Medium);
                            x.TotalPages().FontSize(9).FontColor(Colors.Grey.Medium);
                        });
                });
            })
            .GeneratePdf(filePath);
        }

        /// <summary>
        /// Draws a two-part row: a stretching left column with two brand lines, and a fixed
        /// 120-point right column with the date and the title.
        /// </summary>
        private void ComposeHeader(IContainer container, string title)
        {
            container.Row(row =>
            {
                row.RelativeItem()
                    .Column(column =>
                    {
                        column.Item()
                            .Text("Schooleasy")
                            .FontSize(20)
                            .Bold()
                            .FontColor(Colors.Blue.Medium);

                        column.Item()
                            .Text("School Management System")
                            .FontSize(11)
                            .FontColor(Colors.Grey.Medium);
                    });

                row.ConstantItem(120)
                    .Column(column =>
                    {
                        // The date is read when the PDF is generated. The "/" in the format string
                        // is the current culture's date separator, so other cultures may print a
                        // different character.
                        column.Item()
                            .AlignRight()
                            .Text(DateTime.Now.ToString("dd/MM/yyyy"))
                            .FontSize(10)
                            .FontColor(Colors.Grey.Medium);

                        column.Item()
                            .AlignRight()
                            .Text(title)
                            .FontSize(10)
                            .FontColor(Colors.Grey.Medium);
                    });
            });
        }

        /// <summary>
        /// Renders sections in parse order. Each item is checked as bullet, then numbered, then
        /// table, then plain text; the parser sets at most one flag per item.
        /// </summary>
        private void ComposeContent(IContainer container, HelpContent content)
        {
            container.Column(column =>
            {
                // Title
                column.Item()
                    .Text(content.Title)
                    .FontSize(18)
                    .Bold()
                    .FontColor(Colors.Blue.Medium);

                column.Item()
                    .PaddingBottom(10)
                    .Text("Help Documentation")
                    .FontSize(10)
                    .FontColor(Colors.Grey.Medium);

                // Sections
                foreach (var section in content.Sections)
                {
                    // The first section collects any lines before the first "##" line and has an
                    // empty title, which still gets a padded heading item.
                    column.Item()
                        .PaddingTop(15)
                        .Text(section.Title)
                        .FontSize(14)
                        .Bold()
                        .FontColor(Colors.Blue.Darken1);

                    foreach (var para in section.Items)
                    {
                        if (para.IsBullet)
                        {
                            // Subheadings from "###" lines are also stored as bullets, so they
                            // print as "• ► text".
                            column.Item()
                                .PaddingLeft(15)
                                .Text("• " + para.Text)
                                .FontSize(11);
                        }
                        else if (para.IsNumbered)
                        {
                            // The number printed is the one parsed from the source line; items are
                            // not renumbered.
                            column.Item()
                                .PaddingLeft(15)
                                .Text(para.Number + ". " + para.Text)
                                .FontSize(11);
                        }
                        else if (para.IsTable)
                        {
                            // The parser creates one table item per "|" line, so a markdown table
                            // with several rows comes out as stacked one-row tables.
                            column.Item()
                                .PaddingTop(5)
                                .Table(table =>
                                {
                                    table.ColumnsDefinition(columns =>
                                    {
                                        // A 2:3 ratio gives the key column 40% of the width and
                                        // the value column 60%.
                                        columns.RelativeColumn(2);
                                        columns.RelativeColumn(3);
                                    });

                                    foreach (var row in para.TableRows)
                                    {
                                        // Each row must hold at least two strings; the first cell
                                        // is shaded and bold, the second plain.
                                        table.Cell()
                                            .Background(Colors.Grey.Lighten3)
                                            .Padding(5)
                                            .Text(row[0])
                                            .Bold();

                                        table.Cell()
                                            .Padding(5)
                                            .Text(row[1]);
                                    }
                                });
                        }
                        else if (!string.IsNullOrWhiteSpace(para.Text))
                        {
                            // Items with no flag set and blank text produce no output.
                            column.Item()
                                .PaddingTop(5)
                                .Text(para.Text)
                                .FontSize(11);
                        }
                    }
                }

                // Footer note
                column.Item()
                    .PaddingTop(30)
                    .Text("---")
                    .FontSize(9)
                    .FontColor(Colors.Grey.Medium);

                column.Item()
                    .PaddingTop(5)
                    .Text("Generated from Schooleasy Help System - BRIRIREL SYSTEMS")
                    .FontSize(9)
                    .FontColor(Colors.Grey.Medium);
            });
        }

        /// <summary>
        /// Builds the HelpContent. It picks a title, narrows the HTML to the body, then classifies
        /// each non-blank line after stripping tags. Lines are appended to the current section
        /// until a "##" line starts a new one.
        /// </summary>
        private HelpContent ParseHtmlToPlainText(string html)
        {
            var content = new HelpContent();

            // Extract title
            var titleMatch = Regex.Match(html, @"<title>([^<]+)</title>");
            // "Help" is used when the HTML has no <title> element.
            content.Title = titleMatch.Success ? titleMatch.Groups[1].Value : "Help";

            // Extract body content
            var bodyMatch = Regex.Match(html, @"<div class=""container"">(.*?)</div>\s*</body>", RegexOptions.Singleline);
            // Singleline lets "." span newlines. The lazy group still runs up to the "</div>" that
            // sits directly before "</body>", so nested divs inside the container are kept.
            if (!bodyMatch.Success)
            {
                // This fallback only matches a bare "<body>" tag with no attributes.
                bodyMatch = Regex.Match(html, @"<body>(.*?)</body>", RegexOptions.Singleline);
            }

            // If neither pattern matches, the whole HTML is parsed line by line.
            var bodyContent = bodyMatch.Success ? bodyMatch.Groups[1].Value : html;

            // Extract h1 for title
            var h1Match = Regex.Match(bodyContent, @"<h1[^>]*>([^<]+)</h1>");
            if (h1Match.Success)
            {
                // "[^<]+" only matches an h1 whose content has no nested tags; in that case the
                // <title> text or "Help" is kept.
                content.Title = HttpUtility.HtmlDecode(h1Match.Groups[1].Value);
            }

            // Parse sections and content
            var lines = bodyContent.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            // This untitled section catches content that appears before the first "##" line.
            var currentSection = new HelpSection { Title = "" };

            foreach (var line in lines)
            {
                // Tags are stripped one line at a time, so each check below sees only the plain
                // text of that line. An <h2> only starts a section if its text itself begins with
                // "## ".
                var cleanLine = StripHtmlTags(line).Trim();

                if (string.IsNullOrWhiteSpace(cleanLine)) continue;

                // Check for H2 (Section header)
                if (cleanLine.StartsWith("## "))
                {
                    // A section with no items is dropped when the next one starts. For example,
                    // "## A" directly followed by "## B" loses section A.
                    if (currentSection.Items.Count > 0)
                    {
                        content.Sections.Add(currentSection);
                    }
                    currentSection = new HelpSection { Title = cleanLine.Substring(3) };
                }
                // Check for H3
                else if (cleanLine.StartsWith("### "))
                {
                    // "### Setup" becomes a bullet item with text "► Setup".
                    currentSection.Items.Add(new HelpItem { Text = "► " + cleanLine.Substring(4), IsBullet = true });
                }
                // Check for table rows
                else if (cleanLine.StartsWith("|") && cleanLine.Contains("|"))
                {
                    // Skip separator rows
                    if (!cleanLine.Contains("---"))
                    {
                        // "| Key | Value |" splits into ["", " Key ", " Value ", ""], so cells[1]
                        // and cells[2] are used and any further columns are ignored.
                        var cells = cleanLine.Split('|');
                        // At least three parts means the line has a leading pipe and at least one
                        // more pipe after it.
                        if (cells.Length >= 3)
                        {
                            var tableRows = new List<string[]>();
                            tableRows.Add(new[] { cells[1].Trim(), cells[2].Trim() });
                            currentSection.Items.Add(new HelpItem { IsTable = true, TableRows = tableRows });
                        }
                    }
                }
                // Check for bullet points
                else if (cleanLine.StartsWith("- ") || cleanLine.StartsWith("* "))
                {
                    // Substring(2) removes the "- " or "* " marker.
                    currentSection.Items.Add(new HelpItem { Text = cleanLine.Substring(2), IsBullet = true });
                }
                // Check for numbered items
                else if (char.IsDigit(cleanLine[0]) && cleanLine.Contains("."))
                {
                    // "12. Open the form" yields Number 12 and Text "Open the form".
                    var numMatch = Regex.Match(cleanLine, @"^(\d+)\.\s*(.+)");
                    if (numMatch.Success)
                    {
                        // A digit run too long for int makes int.Parse throw OverflowException,
                        // and nothing here catches it.
                        currentSection.Items.Add(new HelpItem { Number = int.Parse(numMatch.Groups[1].Value), Text = numMatch.Groups[2].Value, IsNumbered = true });
                    }
                    else
                    {
                        // A line such as "3D view." starts with a digit and contains a dot but
                        // does not match the pattern, so it is kept as plain text.
                        currentSection.Items.Add(new HelpItem { Text = cleanLine });
                    }
                }
                // Regular paragraph
                else if (!cleanLine.StartsWith("#"))
                {
                    // Any "#"-led line not handled above, such as "#### Note", is dropped.
                    currentSection.Items.Add(new HelpItem { Text = cleanLine });
                }
            }

            // Add last section
            if (currentSection.Items.Count > 0)
            {
                // The last section is added only if it has at least one item.
                content.Sections.Add(currentSection);
            }

            return content;
        }

        /// <summary>
        /// Turns one line of HTML into trimmed plain text with collapsed whitespace.
        /// </summary>
        private string StripHtmlTags(string html)
        {
            if (string.IsNullOrEmpty(html)) return "";

            // Tags become spaces rather than nothing, so "a<br>b" reads "a b" and words on either
            // side of a tag stay apart.
            var noHtml = Regex.Replace(html, @"<[^>]+>", " ");
            noHtml = Regex.Replace(noHtml, @"\s+", " ");
            // Entities are decoded last, so an encoded "&lt;b&gt;" survives as literal text
            // instead of being stripped.
            return HttpUtility.HtmlDecode(noHtml).Trim();
        }
    }

    /// <summary>
    /// Root of the parsed tree: the page title plus its sections in document order.
    /// </summary>
    public class HelpContent
    {
        public string Title { get; set; } = "";
        public List<HelpSection> Sections { get; set; } = new List<HelpSection>();
    }

    /// <summary>
    /// One section of the parsed tree: a heading taken from a "##" line and its items in source
    /// order.
    /// </summary>
    public class HelpSection
    {
        public string Title { get; set; } = "";
        public List<HelpItem> Items { get; set; } = new List<HelpItem>();
    }

    /// <summary>
    /// One parsed line. The flags tell ComposeContent how to render it; an item with no flag set is
    /// a plain paragraph.
    /// </summary>
    public class HelpItem
    {
        public string Text { get; set; } = "";
        public bool IsBullet { get; set; }
        public bool IsNumbered { get; set; }
        public int Number { get; set; }
        public bool IsTable { get; set; }
        /// <summary>
        /// The parser stores exactly one two-cell row here, and ComposeContent reads indexes 0 and
        /// 1.
        /// </summary>
        public List<string[]> TableRows { get; set; } = new List<string[]>();
    }
}
