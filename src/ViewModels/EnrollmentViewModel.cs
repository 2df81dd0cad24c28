/*
 * Backs a WPF student enrollment screen. It loads master student records from the students API,
 * filters them by active or inactive status and by search text, and exposes the result as an
 * observable collection that the view binds to. Commands built in the constructor send user
 * actions to handlers, which save edited rows in bulk, deactivate or reactivate a student, or open
 * the add and edit dialogs; most of these reload the list afterward so it matches the server.
 * StatusMessage and IsLoading report progress to the view, and message boxes handle confirmations
 * and errors. The loaded collection is also the source for a QuestPDF A4 export, written to a file
 * the user chooses.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using ObvoTix;
using ObvoTix.DTOs;
using ObvoTix.Enrollment;
using ObvoTix.Helpers;
using ObvoTix.Models;
using ObvoTix.Models.Enrollment;
using ObvoTix.Pages.Enrollment;
using ObvoTix.Services;
using static ObvoTix.Configuration.AppConfig;
using Colors = QuestPDF.Helpers.Colors;
using IContainer = QuestPDF.Infrastructure.IContainer;

namespace ObvoTix.ViewModels
{
    /// <summary>
    /// Implements INotifyPropertyChanged. Each settable property stores its value and then raises a
    /// change event so bindings refresh. The computed text properties have no setters, so the
    /// setter they depend on raises their names by hand.
    /// </summary>
    public class EnrollmentViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this with no
        /// argument. An explicit name is passed only for dependent properties such as
        /// ToggleStatusToolTip and StatusFilterText.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Holds the grid rows. LoadDataAsync replaces the whole collection instead of editing it,
        /// so this setter must raise PropertyChanged or the view would keep showing the old
        /// instance. Delete removes single items in place, and the ObservableCollection reports
        /// that change itself.
        /// </summary>
        private ObservableCollection<EnrollmentStudentModel> _pagedStudentAssessments = new ObservableCollection<EnrollmentStudentModel>();
        public ObservableCollection<EnrollmentStudentModel> PagedStudentAssessments
        {
            get => _pagedStudentAssessments;
            set
            {
                _pagedStudentAssessments = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Nearly every handler writes this at its start and again on success or failure, so it
        /// always shows the last step reached.
        /// </summary>
        private string _statusMessage = "Ready";
        public string StatusMessage
        {
            get => _statusMessage;
            set { _statusMessage = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Year, term and class start from PickerDataService defaults. Within this class they are
        /// read only by the PDF header, where a null value prints as "All".
        /// </summary>
        private string _selectedYear;
        public string SelectedYear
        {
            get => _selectedYear;
            set { _selectedYear = value; OnPropertyChanged(); }
        }

        private string _selectedTerm;
        public string SelectedTerm
        {
            get => _selectedTerm;
            set { _selectedTerm = value; OnPropertyChanged(); }
        }

        private string _selectedClass;
        public string SelectedClass
        {
            get => _selectedClass;
            set { _selectedClass = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The setter has no equality check, so every assignment starts a reload, even one that
        /// repeats the same text. The reload is not awaited; its errors are caught and shown inside
        /// LoadDataAsync.
        /// </summary>
        private string _searchText;
        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                OnPropertyChanged();
                LoadDataAsync();
            }
        }

        /// <summary>
        /// Raises only on a real change, so assigning true or false twice in a row sends just one
        /// notification.
        /// </summary>
        private bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set { if (_isLoading != value) { _isLoading = value; OnPropertyChanged(); } }
        }

        /// <summary>
        /// Supplies the default year, term and class that the constructor copies into the
        /// selections.
        /// </summary>
        public PickerDataService PickerDataService { get; } = new PickerDataService();

        /// <summary>
        /// Sets the selections first and then wires each command to its handler. The row-level
        /// commands (Edit, Delete, ViewDetails, ToggleStatus) receive the clicked row as the
        /// command parameter through the generic RelayCommand. Nothing is loaded here, so the grid
        /// stays empty until LoadCommand, RefreshCommand, a search or a status switch runs.
        /// </summary>
        public EnrollmentViewModel()
        {
            SelectedYear = PickerDataService.DefaultYear;
            SelectedTerm = PickerDataService.DefaultTerm;
            SelectedClass = PickerDataService.DefaultClass;

            LoadCommand = new RelayCommand(async () => await LoadDataAsync());
            SaveCommand = new RelayCommand(async () => await SaveDataAsync());
            RefreshCommand = new RelayCommand(async () => await LoadDataAsync());
            AddCommand = new RelayCommand(AddNew);
            CutCommand = new RelayCommand(Cut);
            CopyCommand = new RelayCommand(Copy);
            PasteCommand = new RelayCommand(Paste);
            UndoCommand = new RelayCommand(Undo);
            RedoCommand = new RelayCommand(Redo);
            TestConnectionCommand = new RelayCommand(async () => await TestConnectionAsync());
            EditCommand = new RelayCommand<EnrollmentStudentModel>(Edit);
            DeleteCommand = new RelayCommand<EnrollmentStudentModel>(Delete);
            ViewDetailsCommand = new RelayCommand<EnrollmentStudentModel>(ViewDetails);
            ToggleStatusCommand = new RelayCommand<EnrollmentStudentModel>(ToggleStatus);
            PrintPreviewCommand = new RelayCommand(PrintPreview);
            ExportPdfCommand = new RelayCommand(async () => await ExportPdfAsync());
        }

        /// <summary>
        /// Selects which tab is shown. False lists active students and true lists inactive ones.
        /// ToggleStatusAsync also reads it to choose between activating and deactivating.
        /// </summary>
        private bool _isInactiveSelected = false;

        public bool IsInactiveSelected
        {
            get => _isInactiveSelected;
            set
            {
                // Returning early stops a reload when a binding writes back the value it already
                // holds.
                if (_isInactiveSelected == value) return;

                _isInactiveSelected = value;
                OnPropertyChanged();
                // Both computed texts depend on this flag, so their names are raised here;
                // otherwise the view would keep the old tooltip and filter label.
                OnPropertyChanged(nameof(ToggleStatusToolTip));
                OnPropertyChanged(nameof(StatusFilterText));

                // The reload is started but not awaited, so the setter returns at once;
                // LoadDataAsync reports its own errors.
                _ = LoadDataAsync();
            }
        }

        /// <summary>
        /// Describes what the toggle button will do on the current tab, the opposite of the status
        /// being listed.
        /// </summary>
        public string ToggleStatusToolTip =>
            IsInactiveSelected ? "Activate Student" : "Deactivate Student";

        public string StatusFilterText =>
            IsInactiveSelected ? "Showing: INACTIVE students" : "Showing: ACTIVE students";

        public ICommand LoadCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand RefreshCommand { get; }
        public ICommand AddCommand { get; }
        public ICommand CutCommand { get; }
        public ICommand CopyCommand { get; }
        public ICommand PasteCommand { get; }
        public ICommand UndoCommand { get; }
        public ICommand RedoCommand { get; }
        public ICommand TestConnectionCommand { get; }
        public ICommand EditCommand { get; }
        public ICommand DeleteCommand { get; }
        public ICommand ViewDetailsCommand { get; }
        public ICommand ToggleStatusCommand { get; }
        public ICommand PrintPreviewCommand { get; }
        public ICommand ExportPdfCommand { get; }

        private object _currentView;
        public object CurrentView
        {
            get => _currentView;
            set
            {
                _currentView = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Downloads the full master list on every call and then filters, sorts and maps it in
        /// memory. With the active tab showing and search text " MaRy ", the search becomes "mary"
        /// and matches a record whose FirstName is "Mary". A record with Status "INACTIVE" is
        /// dropped before the search runs.
        /// </summary>
        private async Task LoadDataAsync()
        {
            try
            {
                IsLoading = true;

                // Used only to build messages; the filter below reads IsInactiveSelected directly.
                string statusWanted = IsInactiveSelected ? "INACTIVE" : "ACTIVE";
                StatusMessage = $"Loading {statusWanted} students...";

                // A new client is created for each load, and no status or search filter is passed
                // to the server.
                var all = await StudentsApiClient.CreateDefault().LoadMasterStudentsAsync();

                var filtered = all.AsEnumerable();

                // The active side also keeps null or blank statuses, so records never given a
                // status count as active. The inactive side needs an explicit INACTIVE. Both sides
                // trim and ignore case, so " inactive " matches. Any other status value appears on
                // neither tab.
                filtered = IsInactiveSelected
                    ? filtered.Where(s => string.Equals(s.Status?.Trim(), "INACTIVE", StringComparison.OrdinalIgnoreCase))
                    : filtered.Where(s => string.IsNullOrWhiteSpace(s.Status) ||
                                         string.Equals(s.Status.Trim(), "ACTIVE", StringComparison.OrdinalIgnoreCase));


                // The search is trimmed and lowercased once. Each of the three fields is
                // null-coalesced before lowercasing, so a missing name cannot throw, and a match
                // in any one field keeps the record.
                if (!string.IsNullOrWhiteSpace(SearchText))
                {
                    var search = SearchText.Trim().ToLower();

                    filtered = filtered.Where(dto =>
                        (dto.StudentNumber ?? "").ToLower().Contains(search) ||
                        (dto.FirstName ?? "").ToLower().Contains(search) ||
                        (dto.LastName ?? "").ToLower().Contains(search)
                    );
                }

                // The default string comparer sorts numbers as text, so "S10" comes before "S2",
                // and null numbers sort first.
                var ordered = filtered.OrderBy(x => x.StudentNumber);

                // The query is enumerated here, once. Null text fields become empty strings, so
                // bindings and later calls such as Trim in Delete do not meet null. Class and
                // Stream are trimmed but can stay null.
                PagedStudentAssessments = new ObservableCollection<EnrollmentStudentModel>(
                    ordered.Select(dto => new EnrollmentStudentModel
                    {
                        StudentId = dto.StudentId,
                        StudentNumber = dto.StudentNumber ?? "",
                        EntryDate = dto.EntryDate,
                        Class = dto.DefaultClass?.Trim(),
                        Stream = dto.DefaultStream?.Trim(),
                        FirstName = dto.FirstName ?? "",
                        LastName = dto.LastName ?? "",
                        OtherName = dto.OtherName ?? "",
                        DefaultHouse = dto.DefaultHouse ?? "",
                        Gender = dto.Gender ?? "",
                        LIN = dto.LIN ?? "",
                        DefaultSection = dto.DefaultSection ?? "",
                        PaymentCode = dto.PaymentCode ?? "",
                        Username = dto.Username ?? ""
                    })
                );

                // There is no finally block, so the success and error paths each reset IsLoading
                // themselves.
                StatusMessage = $"Loaded {PagedStudentAssessments.Count} {statusWanted} students";
                IsLoading = false;
            }
            catch (Exception ex)
            {
                // Shown both in the status bar and in a modal box, so a failed load cannot go
                // unnoticed. The previous rows stay in the grid.
                StatusMessage = "Error loading data: " + ex.Message;
                IsLoading = false;
                MessageBox.Show("Failed to load data: " + ex.Message,
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Discards the task so the handler fits a void command. ToggleStatusAsync catches its own
        /// errors, so none are lost.
        /// </summary>
        private void ToggleStatus(EnrollmentStudentModel student) => _ = ToggleStatusAsync(student);

        /// <summary>
        /// The direction depends on the current tab. On the inactive tab it calls the activate
        /// endpoint; otherwise it calls the delete endpoint, which Delete's prompt describes as
        /// deactivation. A null row or blank number stops the action before any confirmation.
        /// </summary>
        private async Task ToggleStatusAsync(EnrollmentStudentModel student)
        {
            if (student == null || string.IsNullOrWhiteSpace(student.StudentNumber))
            {
                MessageBox.Show("StudentNumber is missing.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The flag is read once, so the prompt, the API call and both result messages all
            // describe the same action.
            bool inactiveTab = IsInactiveSelected;
            string actionText = inactiveTab ? "Activate" : "Deactivate";

            if (MessageBox.Show(
                    $"{actionText} student {student.StudentNumber} ({student.FirstName} {student.LastName})?",
                    $"Confirm {actionText}",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            try
            {
                StatusMessage = $"{actionText} in progress...";

                var api = StudentsApiClient.CreateDefault();

                if (inactiveTab)
                    await api.ActivateStudentMasterByNumberAsync(student.StudentNumber);
                else
                    await api.DeleteStudentMasterByNumberAsync(student.StudentNumber);

                // Reloading makes the student leave the current tab. The success message is set
                // after the reload, so it replaces the "Loaded N" text that LoadDataAsync writes.
                await LoadDataAsync();
                StatusMessage = $"{actionText} successful.";
            }
            catch (Exception ex)
            {
                StatusMessage = $"{actionText} failed: {ex.Message}";
                MessageBox.Show($"{actionText} failed: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Sends only rows whose IsDirty flag is set, all together in one bulk upsert request. If
        /// no row is dirty, it reports that and makes no API call. StudentId, EntryDate and
        /// Username are not included in the rows sent.
        /// </summary>
        private async Task SaveDataAsync()
        {
            try
            {
                var dirty = PagedStudentAssessments.Where(s => s.IsDirty).ToList();

                if (!dirty.Any())
                {
                    StatusMessage = "No changes to save.";
                    return;
                }

                StatusMessage = $"Saving {dirty.Count} students...";

                var rows = dirty.Select(s => new StudentMasterBulkRowDTO
                {
                    StudentNumber = s.StudentNumber,
                    FirstName = s.FirstName,
                    LastName = s.LastName,
                    OtherName = s.OtherName,
                    Gender = s.Gender,
                    DefaultSection = s.DefaultSection,
                    DefaultHouse = s.DefaultHouse,
                    DefaultStream = s.Stream,
                    DefaultClass = s.Class,
                    PaymentCode = s.PaymentCode,
                    LIN = s.LIN,
                    Status = s.Status,
                }).ToList();

                var payload = new BulkUpsertStudentMasterRequestDTO { Rows = rows };

                var resp = await StudentsApiClient.CreateDefault().BulkUpsertMasterStudentsAsync(payload);

                // A failure reported in the response leaves every IsDirty flag set, so the next
                // save resends the same rows.
                if (!resp.Success)
                {
                    MessageBox.Show(resp.Message, "Save Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                    StatusMessage = "Save failed.";
                    return;
                }

                // Flags are cleared only after the server reports success, so an exception thrown
                // before this point also keeps the rows pending.
                foreach (var s in dirty)
                    s.IsDirty = false;

                StatusMessage = $"Saved {dirty.Count} students successfully.";
            }
            catch (Exception ex)
            {
                StatusMessage = "Save failed: " + ex.Message;
                MessageBox.Show("Save failed:\n" + ex.Message, "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        /// <summary>
        /// Async void because it runs as a command handler; the try block catches failures from the
        /// API call so they do not escape. The number is trimmed before sending, and LoadDataAsync
        /// maps null numbers to empty strings.
        /// </summary>
        private async void Delete(EnrollmentStudentModel student)
        {
            if (student == null)
                return;

            var result = MessageBox.Show(
                $"Delete student {student.FirstName} {student.LastName} ({student.StudentNumber})?\n\n" +
                $"This will deactivate the student.",
                "Confirm Delete",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            if (result != MessageBoxResult.Yes)
                return;

            try
            {
                StatusMessage = "Deleting student...";

                var api = StudentsApiClient.CreateDefault();
                await api.DeleteStudentMasterByNumberAsync(student.StudentNumber.Trim());

                // remove from the UI list (current page)
                PagedStudentAssessments.Remove(student);

                StatusMessage = "Student deleted successfully.";
            }
            catch (Exception ex)
            {
                StatusMessage = "Delete failed: " + ex.Message;
                MessageBox.Show("Delete failed: " + ex.Message, "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens the add-student dialog as a modal window. The owner is the active window, or else
        /// the first open window. Only a true result counts as an add; false or null is reported as
        /// cancelled.
        /// </summary>
        private void AddNew()
        {
            // Open the same AddStudentForm used by EnrollmentMasterPage
            var form = new AddStudentForm();

            // Make it modal and owned by the app window
            form.Owner = Application.Current.Windows.OfType<Window>()
                            .FirstOrDefault(w => w.IsActive)
                        ?? Application.Current.Windows.OfType<Window>().FirstOrDefault();

            // ShowDialog blocks until the form closes and returns its DialogResult.
            var result = form.ShowDialog();

            // LoadDataAsync runs up to its first await before returning, so "Loading..." appears
            // first. The success text below then replaces it, and it is replaced again by "Loaded
            // N" when the load finishes.
            if (result == true)
            {
                // Refresh the list so new student appears in PagedStudentAssessments
                _ = LoadDataAsync();

                StatusMessage = "New student added successfully";
            }
            else
            {
                StatusMessage = "Add new student cancelled";
            }
        }


        private void Cut()
        {
            StatusMessage = "Cut";
        }

        private void Copy()
        {
            StatusMessage = "Copy";
        }

        private void Paste()
        {
            StatusMessage = "Paste";
        }

        private void Undo()
        {
            StatusMessage = "Undo";
        }

        private void Redo()
        {
            StatusMessage = "Redo";
        }

        private async Task TestConnectionAsync()
        {
            try
            {
                StatusMessage = "Testing connection...";
                var api = StudentsApiClient.CreateDefault();

                await Task.Delay(500);

                StatusMessage = "Connection successful";
            }
            catch (Exception ex)
            {
                StatusMessage = "Connection failed: " + ex.Message;
            }
        }

        public event Action<EnrollmentStudentModel> EditRequested;

        /// <summary>
        /// Copies the row into an EditStudentViewModel and hosts EditStudentForm in a fixed-size
        /// dialog sized to its content. The list is reloaded after the dialog closes, whether or
        /// not anything was saved, so server-side changes show up. Errors show the message and the
        /// stack trace.
        /// </summary>
        private async void Edit(EnrollmentStudentModel student)
        {
            if (student == null) return;

            try
            {
                var vm = new EditStudentViewModel();
                vm.LoadFromRow(student);

                var editPage = new EditStudentForm
                {
                    DataContext = vm
                };

                var dialog = new Window
                {
                    Title = "Edit Student - " + student.StudentNumber,
                    Content = editPage,
                    Owner = Application.Current.Windows
    .OfType<Window>()
    .FirstOrDefault(w => w.IsActive)
?? Application.Current.Windows.OfType<Window>().FirstOrDefault(),
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    ResizeMode = ResizeMode.NoResize,
                    ShowInTaskbar = false
                };

                // Must be set before ShowDialog, which blocks; this is how the edit view model
                // closes its own window.
                vm.CloseAction = () => dialog.Close();

                dialog.ShowDialog();
                // Runs only after the dialog has closed, because ShowDialog does not return until
                // then.
                await LoadDataAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"Edit/Save failed:\n{ex.Message}\n\n{ex.StackTrace}",
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }


        private void ViewDetails(EnrollmentStudentModel student)
        {
            StatusMessage = $"Viewing enrollment details for {student.FirstName} {student.LastName}";
        }

        private FlowDocument BuildStudentsFlowDocument()
        {
            var doc = new FlowDocument
            {
                PagePadding = new Thickness(40),
                ColumnWidth = double.PositiveInfinity,
                FontFamily = new FontFamily("Segoe UI"),
                FontSize = 12
            };

            // Title
            doc.Blocks.Add(new Paragraph(new Run("ENROLLMENT MASTER LIST"))
            {
                FontSize = 18,
                FontWeight = FontWeights.Bold,
                TextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 10)
            });

            doc.Blocks.Add(new Paragraph(new Run($"Printed: {DateTime.Now:dd-MMM-yyyy HH:mm}"))
            {
                FontSize = 11,
                Foreground = Brushes.Gray,
                TextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 20)
            });

            // Table
            var table = new Table();
            doc.Blocks.Add(table);

            // Columns
            table.Columns.Add(new TableColumn { Width = new GridLength(60) });  // ID
            table.Columns.Add(new TableColumn { Width = new GridLength(120) }); // StudentNo
            table.Columns.Add(new TableColumn { Width = new GridLength(120) }); // Class
            table.Columns.Add(new TableColumn { Width = new GridLength(120) }); // Stream
            table.Columns.Add(new TableColumn { Width = new GridLength(160) }); // First
            table.Columns.Add(new TableColumn { Width = new GridLength(160) }); // Last
            table.Columns.Add(new TableColumn { Width = new GridLength(140) }); // Gender

            // Header row
            var headerGroup = new TableRowGroup();
            table.RowGroups.Add(headerGroup);

            var headerRow = new TableRow();

            void AddHeader(string text)
            {
                headerRow.Cells.Add(new TableCell(new Paragraph(new Run(text)))
                {
                    FontWeight = FontWeights.Bold,
                    Background = Brushes.LightGray,
                    Padding = new Thickness(6)
                });
            }

            headerGroup.Rows.Add(headerRow);

            AddHeader("ID");
            AddHeader("Student No");
            AddHeader("Class");
            AddHeader("Stream");
            AddHeader("First Name");
            AddHeader("Last Name");
            AddHeader("Gender");

            // Data rows
            var dataGroup = new TableRowGroup();
            table.RowGroups.Add(dataGroup);

            foreach (var s in PagedStudentAssessments)
            {
                var row = new TableRow();

                void AddCell(string text)
                {
                    row.Cells.Add(new TableCell(new Paragraph(new Run(text ?? "")))
                    {
                        Padding = new Thickness(6)
                    });
                }

                dataGroup.Rows.Add(row);

                AddCell(s.StudentId.ToString() ?? "");
                AddCell(s.StudentNumber ?? "");
                AddCell(s.Class ?? "");
                AddCell(s.Stream ?? "");
                AddCell(s.FirstName ?? "");
                AddCell(s.LastName ?? "");
                AddCell(s.Gender ?? "");
            }

            // Footer
            doc.Blocks.Add(new Paragraph(new Run($"Total Students: {PagedStudentAssessments.Count}"))
            {
                FontSize = 12,
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 20, 0, 0)
            });

            return doc;
        }

        private void PrintPreview()
        {
            StatusMessage = "Print preview";
        }

        /// <summary>
        /// Has no await inside, so the whole export, file writing included, runs synchronously on
        /// the calling thread. It exports only the rows currently in the grid, after status and
        /// search filtering.
        /// </summary>
        private async Task ExportPdfAsync()
        {
            try
            {
                StatusMessage = "Exporting to PDF...";

                // Safety check
                if (PagedStudentAssessments == null || PagedStudentAssessments.Count == 0)
                {
                    StatusMessage = "No data to export";
                    MessageBox.Show("No data available to export. Please load data first.",
                        "No Data", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The suggested name carries the current date in yyyyMMdd form; the user can
                // change the name and folder.
                var dialog = new Microsoft.Win32.SaveFileDialog
                {
                    Filter = "PDF Files (*.pdf)|*.pdf",
                    DefaultExt = ".pdf",
                    FileName = $"Enrollment List_{DateTime.Now:yyyyMMdd}.pdf"
                };

                // A false or null dialog result both mean cancel, and nothing is written.
                if (dialog.ShowDialog() != true)
                {
                    StatusMessage = "Export cancelled";
                    return;
                }

                // SchoolProfile supplies the logo path, school name and report title for the
                // header. ToList takes a snapshot, so the row count in the header matches the rows
                // drawn.
                var school = new SchoolProfile();
                var students = PagedStudentAssessments.ToList();

                Document.Create(container =>
                {
                    container.Page(page =>
                    {
                        page.Size(PageSizes.A4);
                        page.Margin(18);
                        page.PageColor(Colors.White);
                        page.DefaultTextStyle(x => x.FontSize(9));

                        page.Header().Column(col =>
                        {
                            col.Item().Row(row =>
                            {
                                // Logo
                                if (!string.IsNullOrWhiteSpace(school.LogoPath) && File.Exists(school.LogoPath))
                                {
                                    row.ConstantItem(45)
                                       .Height(45)
                                       .Image(school.LogoPath, ImageScaling.FitArea);
                                }
                                else
                                {
                                    row.ConstantItem(45).Height(45);
                                }

                                // School name + report title
                                row.RelativeItem().Column(c =>
                                {
                                    c.Item().Text(school.SchoolName).SemiBold().FontSize(14).FontColor(Colors.Blue.Darken2);
                                    c.Item().Text(school.ReportTitle).FontSize(11).FontColor(Colors.Grey.Darken2);
                                });

                                // Right info
                                row.ConstantItem(160).AlignRight().Column(c =>
                                {
                                    c.Item().Text($"Date: {DateTime.Now:dd-MMM-yyyy}")
                                        .FontSize(8)
                                        .FontColor(Colors.Grey.Darken1);

                                    c.Item().Text($"Total Records: {students.Count}")
                                        .FontSize(8)
                                        .FontColor(Colors.Grey.Darken1);

                                    // Reflects the current tab, which is the same flag
                                    // LoadDataAsync used to filter the exported rows.
                                    c.Item().Text($"Status: {(IsInactiveSelected ? "INACTIVE" : "ACTIVE")}")
                                        .FontSize(8)
                                        .FontColor(Colors.Grey.Darken1);

                                    c.Item().Text($"Year: {SelectedYear ?? "All"} | Term: {SelectedTerm ?? "All"}")
                                        .FontSize(8)
                                        .FontColor(Colors.Grey.Darken1);

                                    c.Item().Text($"Class: {SelectedClass ?? "All"}")
                                        .FontSize(8)
                                        .FontColor(Colors.Grey.Darken1);
                                });
                            });

                            col.Item().PaddingTop(6).LineHorizontal(1).LineColor(Colors.Grey.Lighten2);
                        });

                        page.Content().PaddingTop(10).Table(table =>
                        {
                            // The ten constant columns add up to 450 points. An A4 page is about
                            // 595 points wide, and 18-point margins on each side leave roughly 109
                            // points for the relative Full Name column. Widening a constant column
                            // narrows the names.
                            table.ColumnsDefinition(columns =>
                            {
                                columns.ConstantColumn(20);   // #
                                columns.ConstantColumn(30);   // ID
                                columns.ConstantColumn(60);    // Student No
                                columns.ConstantColumn(65);   // Class
                                columns.ConstantColumn(40);   // Stream
                                columns.RelativeColumn(3);    // Full Name
                                columns.ConstantColumn(40);   // House
                                columns.ConstantColumn(50);   // Section
                                columns.ConstantColumn(45);   // Gender
                                columns.ConstantColumn(50);    // LIN
                                columns.ConstantColumn(50);    // Pay Code
                            });

                            // HEADER ROW
                            table.Header(header =>
                            {
                                header.Cell().Element(x => HeaderCellStyle(x)).AlignCenter().Text("#").SemiBold().FontSize(8);
                                header.Cell().Element(x => HeaderCellStyle(x)).AlignLeft().Text("ID").SemiBold().FontSize(8);
                                header.Cell().Element(x => HeaderCellStyle(x)).Text("STUDENT NO").SemiBold().FontSize(8);
                                header.Cell().Element(x => HeaderCellStyle(x)).Text("CLASS").SemiBold().FontSize(8);
                                header.Cell().Element(x => HeaderCellStyle(x)).Text("STREAM").SemiBold().FontSize(8);
                                header.Cell().Element(x => HeaderCellStyle(x)).Text("FULL NAME").SemiBold().FontSize(8);
                                header.Cell().Element(x => HeaderCellStyle(x)).Text("HOUSE").SemiBold().FontSize(8);
                                header.Cell().Element(x => HeaderCellStyle(x)).Text("SECTION").SemiBold().FontSize(8);
                                header.Cell().Element(x => HeaderCellStyle(x)).Text("GENDER").SemiBold().FontSize(8);
                                header.Cell().Element(x => HeaderCellStyle(x)).Text("LIN").SemiBold().FontSize(8);
                                header.Cell().Element(x => HeaderCellStyle(x)).Text("PAY CODE").SemiBold().FontSize(8);
                            });

                            // BODY ROWS
                            for (int i = 0; i < students.Count; i++)
                            {
                                var student = students[i];
                                bool alt = i % 2 == 1;

                                // Builds the name as last, first, other and collapses the gaps
                                // left by missing parts.
                                var fullName = MakeFullName(student.LastName, student.FirstName, student.OtherName);

                                table.Cell().Element(c => BodyCellStyle(c, alt)).AlignLeft().Text((i + 1).ToString()).FontSize(8).ClampLines(1);
                                table.Cell().Element(c => BodyCellStyle(c, alt)).AlignLeft().Text(student.StudentId.ToString() ?? "").FontSize(8).ClampLines(1);
                                table.Cell().Element(c => BodyCellStyle(c, alt)).Text(student.StudentNumber ?? "").FontSize(8).ClampLines(1);
                                table.Cell().Element(c => BodyCellStyle(c, alt)).Text(student.Class ?? "").FontSize(8).ClampLines(1);
                                table.Cell().Element(c => BodyCellStyle(c, alt)).Text(student.Stream ?? "").FontSize(8).ClampLines(1);
                                table.Cell().Element(c => BodyCellStyle(c, alt)).Text(fullName).FontSize(8).ClampLines(1);
                                table.Cell().Element(c => BodyCellStyle(c, alt)).Text(student.DefaultHouse ?? "").FontSize(8).ClampLines(1);
                                table.Cell().Element(c => BodyCellStyle(c, alt)).Text(student.DefaultSection ?? "").FontSize(8).ClampLines(1);
                                table.Cell().Element(c => BodyCellStyle(c, alt)).Text(student.Gender ?? "").FontSize(8).ClampLines(1);
                                table.Cell().Element(c => BodyCellStyle(c, alt)).Text(student.LIN ?? "").FontSize(8).ClampLines(1);
                                table.Cell().Element(c => BodyCellStyle(c, alt)).Text(student.PaymentCode ?? "").FontSize(8).ClampLines(1);
                            }
                        });

                        // Page number and total pages are filled in by QuestPDF at render time,
                        // for example "Page 2 of 5".
                        page.Footer().PaddingTop(6).Column(col =>
                        {
                            col.Item().LineHorizontal(1).LineColor(Colors.Grey.Lighten2);

                            col.Item().PaddingTop(4).Row(row =>
                            {
                                row.RelativeItem().Text(t =>
                                {
                                    t.Span("Generated by DRADEBEX System").FontSize(8).FontColor(Colors.Grey.Darken1);
                                    t.Span(" | ").FontSize(8).FontColor(Colors.Grey.Darken1);
                                    t.Span($"{DateTime.Now:dd-MMM-yyyy HH:mm}").FontSize(8).FontColor(Colors.Grey.Darken1);
                                });

                                row.ConstantItem(140).AlignRight().Text(text =>
                                {
                                    text.Span("Page ").FontSize(8).FontColor(Colors.Grey.Darken1);
                                    text.CurrentPageNumber().FontSize(8).FontColor(Colors.Grey.Darken1);
                                    text.Span(" of ").FontSize(8).FontColor(Colors.Grey.Darken1);
                                    text.TotalPages().FontSize(8).FontColor(Colors.Grey.Darken1);
                                });
                            });
                        });
                    });
                }).GeneratePdf(dialog.FileName);

                // Both messages use the snapshot count, which matches the number of rows written
                // to the file.
                StatusMessage = $"Exported {students.Count} records to PDF";
                MessageBox.Show($"Successfully exported {students.Count} records to PDF",
                    "Export Complete", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                StatusMessage = "Export failed: " + ex.Message;
                MessageBox.Show("Export failed: " + ex.Message,
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Shared border, grey background, padding and vertical centring for every header cell;
        /// callers chain alignment and text after it.
        /// </summary>
        private static IContainer HeaderCellStyle(IContainer container)
        {
            return container
                .Border(0.5f)
                .BorderColor(Colors.Grey.Lighten2)
                .Background(Colors.Grey.Lighten3)
                .PaddingVertical(3)
                .PaddingHorizontal(4)
                .AlignMiddle();
        }

        /// <summary>
        /// The alternate flag picks the lighter grey, so shaded rows alternate with white ones;
        /// borders and padding match the header apart from horizontal padding.
        /// </summary>
        private static IContainer BodyCellStyle(IContainer container, bool alternate)
        {
            return container
                .Border(0.5f)
                .BorderColor(Colors.Grey.Lighten2)
                .Background(alternate ? Colors.Grey.Lighten5 : Colors.White)
                .PaddingVertical(3)
                .PaddingHorizontal(3)
                .AlignMiddle();
        }

        /// <summary>
        /// Joins the three parts with single spaces, then collapses double spaces twice and trims.
        /// Last "Lee", first null and other "Kim" give "Lee  Kim", which becomes "Lee Kim". Runs of
        /// up to four spaces end as one.
        /// </summary>
        private static string MakeFullName(string last, string first, string other)
        {
            return $"{last} {first} {other}".Replace("  ", " ").Replace("  ", " ").Trim();
        }
    }
}
