/*
 * A WPF dialog for choosing which subjects a class offers in a year and term, editing them in a
 * grid bound to a view model, and saving them. The window creates its view model, makes it the
 * DataContext, and on load copies the caller's year, term, class and stream into that view model
 * before loading subjects. Save commits pending grid edits, asks the view model to save and closes
 * with DialogResult true on success. Import to Selected Term writes the same rows to the year,
 * term and class currently selected. Excel export and import carry the offer, compulsory and
 * max-students settings by subject code through a worksheet named "Class Subjects" with a fixed
 * column layout.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Microsoft.Win32;
using ClosedXML.Excel;
using System.Linq;
using ObvoTix.DTOs.Assessment;
using ObvoTix.Services;
using ObvoTix.ViewModels.Assessment;
using ObvoTix;
using System.Collections.Generic;

namespace ObvoTix.Pages.Assessment
{
    public partial class ConfigureClassSubjectsDialog : Window, INotifyPropertyChanged
    {
        private readonly OptionalSubjectsApiClient _api;
        private readonly PaperApiClient _paperApi;
        /// <summary>
        /// Created in the constructor and set as DataContext, so the handlers' DataContext type
        /// checks find this instance unless DataContext is later replaced.
        /// </summary>
        private readonly ConfigureClassSubjectsViewModel _viewModel;
        private bool _isLoading;

        public ObservableCollection<ClassSubjectWithOfferDTO> Subjects { get; } = new();

        /// <summary>
        /// Set by the caller before the window loads; Window_Loaded reads them once, and a blank
        /// year or term falls back to the picker defaults.
        /// </summary>
        public string AcademicYear { get; set; } = "";
        public string Term { get; set; } = "";
        public string ClassName { get; set; } = "";

        public ConfigureClassSubjectsDialog()
        {
            InitializeComponent();
            _viewModel = new ConfigureClassSubjectsViewModel();
            DataContext = _viewModel;
            // Selections are applied on Loaded rather than here, so AcademicYear, Term, ClassName
            // and Stream set by the caller after construction still take effect.
            Loaded += Window_Loaded;
        }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        private ClassSubjectWithOfferDTO? _selectedSubject;
        public ClassSubjectWithOfferDTO? SelectedSubject
        {
            get => _selectedSubject;
            set
            {
                _selectedSubject = value;
                OnPropertyChanged(nameof(SelectedSubject));
            }
        }

        /// <summary>
        /// Has no initial value and may be null; Window_Loaded turns null or whitespace into an
        /// empty stream.
        /// </summary>
        public string Stream { get; set; }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Example: an AcademicYear of "  " counts as blank, so the picker's DefaultYear is
            // used; ClassName is taken as given, and only null becomes empty.
            _viewModel.SelectedYear = string.IsNullOrWhiteSpace(AcademicYear) ? _viewModel.PickerDataService.DefaultYear : AcademicYear;
            _viewModel.SelectedTerm = string.IsNullOrWhiteSpace(Term) ? _viewModel.PickerDataService.DefaultTerm : Term;
            _viewModel.SelectedClass = ClassName ?? "";
            _viewModel.SelectedStream = string.IsNullOrWhiteSpace(Stream) ? "" : Stream;

            // Runs after all four selections are assigned, so the refresh and the load that
            // follows work from the caller's values rather than the view model's defaults.
            _viewModel.RefreshFilteredClasses();
            await _viewModel.LoadSubjectsAsync();
        }

        private async void Load_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is ConfigureClassSubjectsViewModel vm)
            {
                await vm.LoadSubjectsAsync();
            }
        }

        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is not ConfigureClassSubjectsViewModel vm)
            {
                MessageBox.Show("ViewModel not found.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            try
            {
                // Commits the row being edited and then any remaining edit, so a checkbox or cell
                // still in edit mode is written to its bound subject before the save reads the
                // list.
                dgSubjects.CommitEdit(DataGridEditingUnit.Row, true);
                dgSubjects.CommitEdit();

                // Set before the await and cleared in finally, so it returns to false on success,
                // on a false result and on an exception.
                vm.IsLoading = true;
                bool success = await vm.SaveCurrentConfigurationAsync();

                if (success)
                {
                    MessageBox.Show("Subjects configured successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);

                    // DialogResult true tells the ShowDialog caller a save happened; a failed save
                    // leaves the dialog open for another try.
                    DialogResult = true;
                    Close();
                }
                else
                {
                    MessageBox.Show("Failed to save subjects.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error saving: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                vm.IsLoading = false;
            }
        }

        private async void ImportToNewTerm_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is not ConfigureClassSubjectsViewModel vm)
            {
                MessageBox.Show("ViewModel not found.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Counts the rows ticked Offer across the whole list; with none ticked nothing is
            // imported and no confirmation is shown.
            var offeredCount = vm.Subjects.Where(s => s.IsOffered).ToList().Count;
            if (offeredCount == 0)
            {
                MessageBox.Show("Please check 'Offer' for at least one subject first.", "Validation", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The target comes from the current filter selections, and the rows now in the list
            // are what gets written there.
            var targetYear = vm.SelectedYear;
            var targetTerm = vm.SelectedTerm;
            var targetClass = vm.SelectedClass;

            if (string.IsNullOrWhiteSpace(targetYear) || string.IsNullOrWhiteSpace(targetTerm) || string.IsNullOrWhiteSpace(targetClass))
            {
                MessageBox.Show("Please select target Year, Term and Class from the filters.", "Validation", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The stream appears in the confirmation text, but only year, term and class are
            // passed to the save below.
            var confirmResult = MessageBox.Show(
                $"Import selected subjects to:\n\nYear: {targetYear}\nTerm: {targetTerm}\nClass: {targetClass} Stream: {vm.SelectedStream}",
                "Confirm Import to Selected Term",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            if (confirmResult != MessageBoxResult.Yes)
                return;

            try
            {
                vm.IsLoading = true;

                bool success = await vm.SaveConfigurationToTargetAsync(targetYear, targetTerm, targetClass);

                // Unlike Save, a successful import keeps the dialog open and does not set
                // DialogResult.
                if (success)
                {
                    MessageBox.Show("Subjects imported successfully to the selected term.", "Import Complete", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("Failed to import subjects.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error importing to new term: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                vm.IsLoading = false;
            }
        }

        /// <summary>
        /// Not wired to the combos: a reload on every pick would replace the rows that "Import to
        /// Selected Term" copies to the year, term and class the combos show. Load reloads.
        /// </summary>
        private async void Filter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is ConfigureClassSubjectsViewModel vm)
            {
                await vm.LoadSubjectsAsync();
            }
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as ConfigureClassSubjectsViewModel;
            if (vm == null) return;

            // Prefers the view model's selection and falls back to the grid's selected row when
            // that is null.
            var subject = vm.SelectedSubject ?? dgSubjects.SelectedItem as ClassSubjectWithOfferDTO;
            if (subject == null)
            {
                MessageBox.Show("Please select a subject to delete.", "Delete", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var result = MessageBox.Show($"Are you sure you want to delete subject '{subject.SubjectName}' from the list?",
                "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                // Removes the row from the in-memory list only; no save call is made here, so the
                // removal lasts only if a later save writes the list.
                vm.Subjects.Remove(subject);
                // Clears the selection when it pointed at the removed row, so later actions do not
                // use a subject no longer in the list.
                if (vm.SelectedSubject == subject)
                {
                    vm.SelectedSubject = null;
                }
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Reports a cancel to the ShowDialog caller, even if Import to Selected Term has
            // already written data during this session.
            DialogResult = false;
            Close();
        }

        // Class Subjects Export/Import proceed only with Excel (ClosedXML). Allows users to save/restore offered subjects and their settings.
        private void Export_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var vm = DataContext as ConfigureClassSubjectsViewModel;
                if (vm == null) { MessageBox.Show("ViewModel not found", "Error", MessageBoxButton.OK, MessageBoxImage.Error); return; }

                // The suggested name joins the class and today's date as
                // ClassSubjects_<class>_yyyyMMdd.xlsx, for example class 7A gives
                // ClassSubjects_7A_ followed by the date digits.
                var dlg = new SaveFileDialog
                {
                    Filter = "Excel Workbook (*.xlsx)|*.xlsx",
                    FileName = $"ClassSubjects_{vm.SelectedClass}_{DateTime.Now:yyyyMMdd}.xlsx"
                };
                if (dlg.ShowDialog() != true) return;

                using var wb = new ClosedXML.Excel.XLWorkbook();
                // The sheet name must stay "Class Subjects", because Import_Click opens the
                // worksheet by that exact name.
                var ws = wb.Worksheets.Add("Class Subjects");
                // Column order is shared with Import_Click: 1 offer, 2 code, 3 name, 4 compulsory,
                // 5 max students; import reads columns 1, 2, 4 and 5 and ignores the name.
                ws.Cell(1, 1).Value = "OFFER";
                ws.Cell(1, 2).Value = "SUBJECT CODE";
                ws.Cell(1, 3).Value = "SUBJECT NAME";
                ws.Cell(1, 4).Value = "COMPULSORY";
                ws.Cell(1, 5).Value = "MAX STUDENTS";
                var header = ws.Row(1);
                header.Style.Font.Bold = true;
                header.Style.Fill.BackgroundColor = ClosedXML.Excel.XLColor.LightGray;
                header.Style.Border.BottomBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;

                int row = 2;
                foreach (var s in vm.Subjects)
                {
                    ws.Cell(row, 1).Value = s.IsOffered ? "YES" : "NO";
                    ws.Cell(row, 2).Value = s.SubjectCode;
                    ws.Cell(row, 3).Value = s.SubjectName;
                    ws.Cell(row, 4).Value = s.IsCompulsory ? "YES" : "NO";
                    // A missing MaxStudents is written as 0, so exporting and then reimporting
                    // turns null into 0.
                    ws.Cell(row, 5).Value = s.MaxStudents ?? 0;
                    row++;
                }
                ws.Columns().AdjustToContents();
                // Any failure writing the file throws and is shown by the catch below.
                wb.SaveAs(dlg.FileName);
                MessageBox.Show($"Exported successfully.\n{dlg.FileName}", "Export Complete", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error exporting: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // Class Subjects Export/Import proceed only with Excel (ClosedXML)
        private void Import_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dlg = new OpenFileDialog { Filter = "Excel Workbook (*.xlsx)|*.xlsx", Title = "Select Class Subjects Excel file to import" };
                if (dlg.ShowDialog() != true) return;

                using var wb = new ClosedXML.Excel.XLWorkbook(dlg.FileName);
                // Throws when the workbook has no sheet with this name, and the catch then shows
                // the error.
                var ws = wb.Worksheet("Class Subjects");
                // RangeUsed is null for a sheet with no used cells, which stops the import before
                // any subject is touched.
                if (ws.RangeUsed() == null) { MessageBox.Show("No data found in Excel file.", "Import", MessageBoxButton.OK, MessageBoxImage.Warning); return; }

                var vm = DataContext as ConfigureClassSubjectsViewModel;
                if (vm == null) { MessageBox.Show("ViewModel not found", "Error", MessageBoxButton.OK, MessageBoxImage.Error); return; }

                // Skip(1) drops the first used row as the header row written by Export_Click.
                var rows = ws.RangeUsed().RowsUsed().Skip(1).ToList();
                int count = 0;
                foreach (var wr in rows)
                {
                    // Codes are trimmed and upper-cased before matching, and the lookup below
                    // normalises the grid's SubjectCode the same way before comparing.
                    string code = wr.Cell(2).GetString()?.Trim().ToUpperInvariant();
                    // Anything other than YES in any letter case, including a blank cell, reads as
                    // false.
                    bool offer = wr.Cell(1).GetString()?.Trim().Equals("YES", StringComparison.OrdinalIgnoreCase) ?? false;
                    bool compulsory = wr.Cell(4).GetString()?.Trim().Equals("YES", StringComparison.OrdinalIgnoreCase) ?? false;
                    int? max = wr.Cell(5).GetValue<int?>();

                    if (string.IsNullOrEmpty(code)) continue;

                    // Only rows whose code matches an existing subject are applied; unknown codes
                    // are skipped and never added, and with duplicate codes in the grid only the
                    // first match changes.
                    var match = vm.Subjects.FirstOrDefault(s => s.SubjectCode?.Trim().ToUpperInvariant() == code);
                    if (match != null)
                    {
                        // Changes go straight onto the bound subjects, so an exception on a later
                        // row leaves earlier rows already updated.
                        match.IsOffered = offer;
                        match.IsCompulsory = compulsory;
                        match.MaxStudents = max;
                        // Counts matched rows, so a code repeated in the file is counted each time
                        // and its last row's values win.
                        count++;
                    }
                }
                MessageBox.Show($"Imported {count} subject(s) successfully.", "Import Complete", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error importing: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
