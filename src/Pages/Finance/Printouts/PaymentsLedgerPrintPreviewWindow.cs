/*
 * Splits the ledger rows into fixed-size pages, shows them in a preview list and prints the same
 * page controls on request. Printing detaches the pages from the preview and places each one on a
 * FixedPage inside a FixedDocument. After the print call it detaches them from those fixed pages
 * and rebinds them to the preview.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using ObvoTix.DTOs.Finance;

namespace ObvoTix.Pages.Finance.Printouts
{
    public partial class PaymentsLedgerPrintPreviewWindow : Window
    {
        private readonly List<PaymentsLedgerPrintPage> _pages = new();

        public PaymentsLedgerPrintPreviewWindow(
            List<StudentFeeLedgerDTO> rows,
            string schoolName,
            string year,
            string term,
            string className,
            string section)
        {
            InitializeComponent();

            int rowsPerPage = 18;
            // For example, 40 rows give ceil(40/18) = 3 pages of 18, 18 and 4 rows. With no rows
            // there are no pages and the preview is empty.
            int totalPages = (int)Math.Ceiling(rows.Count / (double)rowsPerPage);

            for (int page = 1; page <= totalPages; page++)
            {
                var pageRows = rows
                    .Skip((page - 1) * rowsPerPage)
                    .Take(rowsPerPage)
                    .ToList();

                var ledgerPage = new PaymentsLedgerPrintPage(
                    pageRows,
                    rows,
                    schoolName,
                    year,
                    term,
                    className,
                    section,
                    page,
                    totalPages);

                _pages.Add(ledgerPage);
            }

            PagesHost.ItemsSource = _pages;
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new PrintDialog();

            // If the dialog is cancelled, the preview is left untouched.
            if (dialog.ShowDialog() != true)
                return;

            // The pages leave the preview while they are placed on fixed pages for printing.
            PagesHost.ItemsSource = null;

            var fixedDoc = new FixedDocument();

            foreach (var page in _pages)
            {
                // Lays out each page at the fixed page size before it is added, so its content has
                // a size when printed.
                page.Measure(new Size(1122, 793));
                page.Arrange(new Rect(new Size(1122, 793)));
                page.UpdateLayout();

                var fixedPage = new FixedPage
                {
                    Width = 1122,
                    Height = 793
                };

                page.Width = 1122;
                page.Height = 793;

                // The page was detached from the preview above, so it can be parented here.
                fixedPage.Children.Add(page);

                var content = new PageContent();
                ((IAddChild)content).AddChild(fixedPage);

                fixedDoc.Pages.Add(content);
            }

            dialog.PrintDocument(fixedDoc.DocumentPaginator, "Payments Ledger");

            // Each control can have only one parent, so this removal must come before the pages
            // are rebound to the preview.
            foreach (var page in _pages)
                (page.Parent as FixedPage)?.Children.Remove(page);

            PagesHost.ItemsSource = _pages;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
