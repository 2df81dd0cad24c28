/*
 * Edits term-level student records in a grid window that binds to itself. Loading reads the filter
 * text boxes, asks the students API for matching rows and replaces Rows with client models marked
 * UNCHANGED and not dirty. Importing hands the grid to BasicExcelHelper for an Excel preview that
 * counts new, edited and unchanged rows. Saving sends every dirty or non-UNCHANGED row in one bulk
 * upsert and reloads on success. StatusMessage reports each step, and failures also raise a
 * message box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using ObvoTix.DTOs;
using ObvoTix.Helpers;
using ObvoTix.Models.Enrollment;
using ObvoTix.Services;

namespace ObvoTix.Pages.Basic;

public partial class StudentBasicDirectDbPage : Window, INotifyPropertyChanged
{
    /// <summary>
    /// One API client, created with the window and reused for every load and save.
    /// </summary>
    private readonly StudentsBasicApiClient _basicApi = StudentsBasicApiClient.CreateDefault();
    private string _statusMessage = "Ready";

    public StudentBasicDirectDbPage()
    {
        InitializeComponent();
        DataContext = this;
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set
        {
            // Raises PropertyChanged only when the text actually differs.
            if (_statusMessage != value)
            {
                _statusMessage = value;
                OnPropertyChanged(nameof(StatusMessage));
            }
        }
    }

    private async void btnLoad_Click(object sender, RoutedEventArgs e)
    {
        await LoadRowsAsync();
    }

    private async Task LoadRowsAsync()
    {
        // Year, term and class are passed as trimmed text even when blank. A blank stream or
        // category becomes null instead, so those two filters are sent as absent rather than
        // empty.
        var year = txtAcademicYear.Text?.Trim();
        var term = txtTerm.Text?.Trim();
        var className = txtClass.Text?.Trim();
        var stream = string.IsNullOrWhiteSpace(txtStream.Text) ? null : txtStream.Text.Trim();
        var category = string.IsNullOrWhiteSpace(txtCategory.Text) ? null : txtCategory.Text.Trim();

        try
        {
            StatusMessage = "Loading records from the API...";
            var apiRows = await _basicApi.LoadStudentsYearTermClassAsync(
                academicYear: year,
                term: term,
                className: className,
                stream: stream,
                category: category);

            // Rows is cleared only after the API call returns, so a failed load leaves the
            // previous rows on screen; unsaved edits are discarded at this point.
            Rows.Clear();
            foreach (var item in apiRows)
            {
                // Null strings from the API become empty strings, and each row starts as UNCHANGED
                // with IsDirty false, so the save filter skips it until it is edited or re-marked.
                var row = new StudentBasicClientModel
                {
                    StudentTermId = item.StudentTermId,
                    RowNum = item.RowNum,
                    StudentNumber = item.StudentNumber ?? string.Empty,
                    AcademicYear = item.AcademicYear ?? string.Empty,
                    Term = item.Term ?? string.Empty,
                    Class = item.Class ?? string.Empty,
                    Stream = item.Stream ?? string.Empty,
                    Section = item.Section ?? string.Empty,
                    PaymentCode = item.PaymentCode ?? string.Empty,
                    Status = item.Status ?? string.Empty,
                    Category = item.Category ?? string.Empty,
                    Username = item.Username ?? string.Empty,
                    DefaultHouse = item.DefaultHouse ?? string.Empty,
                    EntryDate = item.EntryDate,
                    ModifiedDate = item.ModifiedDate,
                    ImportStatus = "UNCHANGED",
                    IsDirty = false
                };

                Rows.Add(row);
            }

            StatusMessage = $"Loaded {Rows.Count} row(s) from API.";
        }
        catch (Exception ex)
        {
            StatusMessage = "Failed to load data.";
            MessageBox.Show(this, ex.Message, "Load Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void btnImport_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var importedRows = BasicExcelHelper.ImportFromExcel(previewDataGrid);
            if (importedRows == null || importedRows.Count == 0)
            {
                StatusMessage = "No rows were imported from the Excel file.";
                return;
            }

            var preview = BasicExcelHelper.PreviewAndHighlight(previewDataGrid, importedRows);
            StatusMessage = $"Preview complete: {preview.NewCount} new, {preview.EditedCount} edited, {preview.UnchangedCount} unchanged.";
        }
        catch (Exception ex)
        {
            StatusMessage = "Import preview failed.";
            MessageBox.Show(this, ex.Message, "Import Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private async void btnSave_Click(object sender, RoutedEventArgs e)
    {
        // A row counts as changed if it is flagged dirty or carries any ImportStatus other than
        // UNCHANGED, compared ignoring case. For example, a row with IsDirty false and
        // ImportStatus "new" is still sent.
        var changedRows = Rows.Where(r => r.IsDirty || !string.Equals(r.ImportStatus, "UNCHANGED", StringComparison.OrdinalIgnoreCase)).ToList();
        if (changedRows.Count == 0)
        {
            StatusMessage = "No changed rows to save.";
            return;
        }

        try
        {
            StatusMessage = "Saving changes via API...";
            var payload = changedRows.Select(r => new StudentAssessmentEditDto
            {
                StudentTermId = r.StudentTermId,
                StudentNumber = r.StudentNumber,
                AcademicYear = r.AcademicYear,
                Term = r.Term,
                Class = r.Class,
                Stream = r.Stream,
                Section = r.Section,
                DefaultHouse = r.DefaultHouse,
                Status = r.Status,
                PaymentCode = r.PaymentCode,
                Category = r.Category,
                LIN = r.LIN,
                Username = r.Username,
                EntryDate = r.EntryDate,
                ImportStatus = r.ImportStatus
            }).ToList();

            // A false result means the call finished without updating rows; only a true result
            // triggers a reload.
            var ok = await _basicApi.BulkUpsertStudentsAsync(payload);
            if (ok)
            {
                StatusMessage = $"Saved {changedRows.Count} row(s) successfully. Reloading current data...";
                // The reload reads the filter boxes again, so it uses whatever filter text is
                // present at save time rather than the text from the previous load.
                await LoadRowsAsync();
            }
            else
            {
                StatusMessage = "Save operation completed with no rows updated.";
            }
        }
        catch (Exception ex)
        {
            StatusMessage = "Save failed.";
            MessageBox.Show(this, ex.Message, "Save Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void btnClear_Click(object sender, RoutedEventArgs e)
    {
        Rows.Clear();
        StatusMessage = "Preview cleared.";
    }

    private void DataGrid_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        // Delete removes the selected rows only when the key did not come from a TextBox, so
        // deleting characters while editing a cell leaves the rows alone.
        if (e.Key == System.Windows.Input.Key.Delete && previewDataGrid.SelectedItems.Count > 0
            && !(e.OriginalSource is System.Windows.Controls.TextBox))
        {
            // The selection is copied to a list first, because removing items from Rows alters
            // SelectedItems during the loop.
            var selected = previewDataGrid.SelectedItems.Cast<StudentBasicClientModel>().ToList();
            foreach (var row in selected)
            {
                Rows.Remove(row);
            }
        }
    }

    /// <summary>
    /// The bound collection that every handler reads and changes. Removing a row here only drops it
    /// from the window and makes no API call.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<StudentBasicClientModel> Rows { get; } = new();

    public event PropertyChangedEventHandler? PropertyChanged;
    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
