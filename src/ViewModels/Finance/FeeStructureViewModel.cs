/*
 * Drives the fee structure screen. It loads active fee types and all fee structures through
 * FinanceApiClient, turns each structure into a FeeStructureRecordViewModel, and keeps them in a
 * master list from which ApplyFilters builds the visible FeeStructures collection. Grid edits mark
 * rows dirty. SaveDataAsync sends each dirty or unsaved row to the API in turn and copies the
 * server's answer back into the row. FeeTypes must be loaded before rows are mapped or saved,
 * because fee names are looked up there. The level toggles narrow the class picker through
 * RefreshFilteredClasses, while delete, export and print only change local state or the status
 * text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ObvoTix.DTOs.Finance;
using ObvoTix.Services;
using ObvoTix.Services.Finance;
using ObvoTix.ViewModels.Assessment;

namespace ObvoTix.ViewModels.Finance
{
    public class FeeStructureViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public PickerDataService PickerDataService { get; } = new();

        /// <summary>
        /// One client serves the whole lifetime of the view model and is used for every fee type
        /// and fee structure call.
        /// </summary>
        private readonly FinanceApiClient _api = FinanceApiClient.CreateDefault();

        private ObservableCollection<FeeStructureRecordViewModel> _feeStructures = new();
        /// <summary>
        /// Master list of every loaded or added row. FeeStructures is only a filtered copy rebuilt
        /// from it, so adds, deletes and saves act here and then call ApplyFilters.
        /// </summary>
        private List<FeeStructureRecordViewModel> _allFeeStructures = new();

        /// <summary>
        /// Holds only active fee types, sorted by name, and doubles as the lookup table for
        /// GetFeeNameForId.
        /// </summary>
        public ObservableCollection<FeeTypeDTO> FeeTypes { get; } = new();
        private ObservableCollection<string> _filteredClasses = new();

        private string _statusMessage = "Ready";
        private string _selectedYear = "";
        private string _selectedTerm = "";
        private string _selectedClass = "";
        private string _selectedFeeType = "";
        /// <summary>
        /// Starts at ACTIVE, so the first ApplyFilters hides inactive rows until the user picks the
        /// blank status or clears the filters.
        /// </summary>
        private string _selectedStatus = "ACTIVE";

        /// <summary>
        /// The blank entry means no status filter, because ApplyFilters skips any blank selection.
        /// </summary>
        public ObservableCollection<string> StatusOptions { get; } =
            new()
            {
                "",
                "ACTIVE",
                "INACTIVE"
            };
        private string _currentSearchText = "";
        /// <summary>
        /// Secondary starts on, so the first RefreshFilteredClasses offers only classes starting
        /// with SENIOR, plus blank entries.
        /// </summary>
        private bool _isSecondarySelected = true;
        private string _selectedSection = "";

        /// <summary>
        /// Sets the default year and term and builds the class list before creating the commands.
        /// No data is fetched until LoadCommand runs.
        /// </summary>
        public FeeStructureViewModel()
        {
            SelectedYear = PickerDataService.DefaultYear;
            SelectedTerm = PickerDataService.DefaultTerm;
            RefreshFilteredClasses();

            LoadCommand = new RelayCommand(async () => await LoadDataAsync());
            // This is the same command object, so a refresh is a full reload from the API that
            // discards unsaved local changes.
            RefreshCommand = LoadCommand;
            // Search and apply-filters both rerun the same local filtering; neither calls the API.
            SearchCommand = new RelayCommand(ApplyFilters);
            ApplyFiltersCommand = new RelayCommand(ApplyFilters);
            ClearFiltersCommand = new RelayCommand(ClearFilters);
            AddCommand = new RelayCommand(AddNew);
            DeleteCommand = new RelayCommand(DeleteSelected);
            SaveCommand = new RelayCommand(async () => await SaveDataAsync());
            ExportCommand = new RelayCommand(() => StatusMessage = "Export will be connected next.");
            ExportPdfCommand = new RelayCommand(() => StatusMessage = "PDF export will be connected next.");
            PrintPreviewCommand = new RelayCommand(() => StatusMessage = "Print preview will be connected next.");
        }

        public bool IsFilterVisible => true;

        /// <summary>
        /// Replaced with a new collection on every ApplyFilters, so bindings see a property change
        /// rather than item changes.
        /// </summary>
        public ObservableCollection<FeeStructureRecordViewModel> FeeStructures
        {
            get => _feeStructures;
            set
            {
                _feeStructures = value;
                OnPropertyChanged(nameof(FeeStructures));
            }
        }

        private FeeStructureRecordViewModel? _selectedFeeStructure;

        public FeeStructureRecordViewModel? SelectedFeeStructure
        {
            get => _selectedFeeStructure;
            set
            {
                _selectedFeeStructure = value;
                OnPropertyChanged(nameof(SelectedFeeStructure));
            }
        }

        public ObservableCollection<string> FilteredClasses
        {
            get => _filteredClasses;
            set
            {
                _filteredClasses = value;
                OnPropertyChanged(nameof(FilteredClasses));
            }
        }

        public string CurrentSearchText
        {
            get => _currentSearchText;
            set
            {
                _currentSearchText = value;
                OnPropertyChanged(nameof(CurrentSearchText));
            }
        }

        public string SelectedYear
        {
            get => _selectedYear;
            set
            {
                _selectedYear = value;
                OnPropertyChanged(nameof(SelectedYear));
            }
        }

        public string SelectedTerm
        {
            get => _selectedTerm;
            set
            {
                _selectedTerm = value;
                OnPropertyChanged(nameof(SelectedTerm));
            }
        }

        public string SelectedClass
        {
            get => _selectedClass;
            set
            {
                _selectedClass = value;
                OnPropertyChanged(nameof(SelectedClass));
            }
        }

        public string SelectedFeeType
        {
            get => _selectedFeeType;
            set
            {
                _selectedFeeType = value;
                OnPropertyChanged(nameof(SelectedFeeType));
            }
        }

        public string SelectedStatus
        {
            get => _selectedStatus;
            set
            {
                _selectedStatus = value;
                OnPropertyChanged(nameof(SelectedStatus));
            }
        }

        public string StatusMessage
        {
            get => _statusMessage;
            set
            {
                _statusMessage = value;
                OnPropertyChanged(nameof(StatusMessage));
            }
        }

        private bool _isLoading;

        public bool IsLoading
        {
            get => _isLoading;
            set { _isLoading = value; OnPropertyChanged(nameof(IsLoading)); }
        }

        private int _totalRecords;

        public int TotalRecords
        {
            get => _totalRecords;
            set { _totalRecords = value; OnPropertyChanged(nameof(TotalRecords)); }
        }

        private int _activeFeeTypes;

        public int ActiveFeeTypes
        {
            get => _activeFeeTypes;
            set { _activeFeeTypes = value; OnPropertyChanged(nameof(ActiveFeeTypes)); }
        }

        private bool _isNurserySelected;
        public bool IsNurserySelected
        {
            get => _isNurserySelected;
            set
            {
                _isNurserySelected = value;
                OnPropertyChanged(nameof(IsNurserySelected));
                // Each level toggle rebuilds the class picker immediately, which may also clear
                // SelectedClass.
                RefreshFilteredClasses();
            }
        }

        private bool _isKindergartenSelected;
        public bool IsKindergartenSelected
        {
            get => _isKindergartenSelected;
            set
            {
                _isKindergartenSelected = value;
                OnPropertyChanged(nameof(IsKindergartenSelected));
                RefreshFilteredClasses();
            }
        }
        private bool _isPrimarySelected;
        public bool IsPrimarySelected
        {
            get => _isPrimarySelected;
            set
            {
                _isPrimarySelected = value;
                OnPropertyChanged(nameof(IsPrimarySelected));
                RefreshFilteredClasses();
            }
        }
        public bool IsSecondarySelected
        {
            get => _isSecondarySelected;
            set
            {
                _isSecondarySelected = value;
                OnPropertyChanged(nameof(IsSecondarySelected));
                RefreshFilteredClasses();
            }
        }
        private bool _isTertiarySelected;
        public bool IsTertiarySelected
        {
            get => _isTertiarySelected;
            set
            {
                _isTertiarySelected = value;
                OnPropertyChanged(nameof(IsTertiarySelected));
                RefreshFilteredClasses();
            }
        }

        private bool _isUniversitySelected;
        public bool IsUniversitySelected
        {
            get => _isUniversitySelected;
            set
            {
                _isUniversitySelected = value;
                OnPropertyChanged(nameof(IsUniversitySelected));
                RefreshFilteredClasses();
            }
        }

        public string SelectedSection
        {
            get => _selectedSection;
            set
            {
                _selectedSection = value;
                OnPropertyChanged(nameof(SelectedSection));
            }
        }

        public ICommand LoadCommand { get; }
        public ICommand RefreshCommand { get; }
        public ICommand SearchCommand { get; }
        public ICommand ApplyFiltersCommand { get; }
        public ICommand ClearFiltersCommand { get; }
        public ICommand AddCommand { get; }
        public ICommand DeleteCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand ExportCommand { get; }
        public ICommand ExportPdfCommand { get; }
        public ICommand PrintPreviewCommand { get; }

        /// <summary>
        /// Loads fee types first so fee names can be resolved, then replaces the master list with
        /// freshly mapped rows, losing any unsaved rows or local deletions. If the structure fetch
        /// throws, the error is shown and the previous list stays in place.
        /// </summary>
        public async Task LoadDataAsync()
        {
            try
            {
                IsLoading = true;
                StatusMessage = "Loading fee structures...";

                await LoadFeeTypesAsync();

                var items = await _api.GetFeeStructuresAsync();

                _allFeeStructures = items
                    .Select(MapDtoToRow)
                    .ToList();

                ReloadFilterLists();
                // ApplyFilters writes its own status text, which the next line replaces with the
                // loaded count.
                ApplyFilters();

                StatusMessage = $"Loaded {_allFeeStructures.Count} fee structure(s).";
            }
            catch (Exception ex)
            {
                StatusMessage = ex.Message;
                MessageBox.Show(ex.Message, "Load Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                IsLoading = false;
            }
        }
        /// <summary>
        /// Failures are reported here and swallowed, so LoadDataAsync carries on. FeeTypes is
        /// cleared only after a successful fetch, so on failure it keeps its earlier contents.
        /// </summary>
        private async Task LoadFeeTypesAsync()
        {
            try
            {
                var items = await _api.GetFeeTypesAsync();

                FeeTypes.Clear();

                foreach (var feeType in items
                    .Where(x => x.IsActive)
                    .OrderBy(x => x.FeeName))
                {
                    FeeTypes.Add(feeType);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Fee Types Load Error");
            }
        }
        /// <summary>
        /// Collects the rows that are dirty or have id zero, then validates and sends each in turn:
        /// it creates when the id is zero and updates otherwise.
        /// </summary>
        private async Task SaveDataAsync()
        {
            try
            {
                var dirtyRows = _allFeeStructures
                    .Where(x => x.IsDirty || x.FeeStructureId == 0)
                    .ToList();

                if (!dirtyRows.Any())
                {
                    StatusMessage = "No changes to save.";
                    return;
                }

                IsLoading = true;
                StatusMessage = "Saving fee structures...";

                foreach (var row in dirtyRows)
                {
                    // A failed check stops the whole save at this row. Rows earlier in the loop
                    // are already stored and are not undone, and the finally block still resets
                    // the loading flags.
                    if (!ValidateRow(row))
                        return;

                    // The finally block clears this flag on every row, so an exception from the
                    // API call cannot leave the row ignoring edits.
                    row.IsLoadingRow = true;

                    var saved = row.FeeStructureId == 0
                        ? await _api.CreateFeeStructureAsync(MapRowToDto(row))
                        : await _api.UpdateFeeStructureAsync(row.FeeStructureId, MapRowToDto(row));

                    // The row is overwritten with what the server returned. IsLoadingRow keeps
                    // these assignments from marking it dirty, and IsDirty is cleared after all of
                    // them.
                    row.FeeStructureId = saved.FeeStructureId;
                    row.AcademicYear = saved.AcademicYear ?? "";
                    row.Term = saved.Term ?? "";
                    row.Class = saved.Class ?? "";
                    // A blank section coming back is stored as ALL, matching MapDtoToRow.
                    row.Section = string.IsNullOrWhiteSpace(saved.Section) ? "ALL" : saved.Section;
                    row.FeeTypeId = saved.FeeTypeId;
                    // If the server omits the name, it is looked up in FeeTypes; an empty string
                    // is used when the id is not an active type.
                    row.FeeName = saved.FeeName ?? GetFeeNameForId(saved.FeeTypeId) ?? "";
                    row.Description = saved.Description ?? "";
                    row.Amount = saved.Amount;
                    row.DueDate = saved.DueDate;
                    row.IsOptional = saved.IsOptional;
                    row.Status = saved.Status ?? "ACTIVE";
                    row.Username = string.IsNullOrWhiteSpace(saved.Username) ? Environment.UserName : saved.Username;
                    row.ModifiedDate = saved.ModifiedDate;
                    // Cleared explicitly, because IsLoadingRow only blocks new marks and the row
                    // was already dirty before the save.
                    row.IsDirty = false;
                    row.IsLoadingRow = false;
                }

                ReloadFilterLists();
                ApplyFilters();

                // Counts every row sent. If an exception occurs partway, earlier rows are stored
                // but this message is never reached.
                StatusMessage = $"Saved {dirtyRows.Count} fee structure(s).";
            }
            catch (Exception ex)
            {
                StatusMessage = ex.Message;
                MessageBox.Show(ex.Message, "Save Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs on success, on a validation stop and on an exception alike.
                foreach (var row in _allFeeStructures)
                    row.IsLoadingRow = false;

                IsLoading = false;
            }
        }
        /// <summary>
        /// Rebuilds the visible list from the master list. It applies an optional search over seven
        /// text fields, then an exact match for each non-blank picker, with every comparison
        /// ignoring case.
        /// </summary>
        private void ApplyFilters()
        {
            IEnumerable<FeeStructureRecordViewModel> query = _allFeeStructures;

            if (!string.IsNullOrWhiteSpace(CurrentSearchText))
            {
                // Substring match on year, term, class, fee name, description, status and
                // username; section and amount are not searched. For example, the search "tuit"
                // keeps a row whose fee name is Tuition.
                var search = CurrentSearchText.Trim();

                query = query.Where(x =>
                    Contains(x.AcademicYear, search) ||
                    Contains(x.Term, search) ||
                    Contains(x.Class, search) ||
                    Contains(x.FeeName, search) ||
                    Contains(x.Description, search) ||
                    Contains(x.Status, search) ||
                    Contains(x.Username, search));
            }

            if (!string.IsNullOrWhiteSpace(SelectedYear))
            {
                query = query.Where(x => EqualsText(x.AcademicYear, SelectedYear));
            }

            if (!string.IsNullOrWhiteSpace(SelectedTerm))
            {
                query = query.Where(x => EqualsText(x.Term, SelectedTerm));
            }

            if (!string.IsNullOrWhiteSpace(SelectedClass))
            {
                query = query.Where(x => EqualsText(x.Class, SelectedClass));
            }

            if (!string.IsNullOrWhiteSpace(SelectedFeeType))
            {
                // Compares names, not ids, so a row with a blank FeeName never matches a chosen
                // fee type.
                query = query.Where(x => EqualsText(x.FeeName, SelectedFeeType));
            }

            if (!string.IsNullOrWhiteSpace(SelectedStatus))
            {
                query = query.Where(x => EqualsText(x.Status, SelectedStatus));
            }

            if (!string.IsNullOrWhiteSpace(SelectedSection))
            {
                query = query.Where(x => EqualsText(x.Section, SelectedSection));
            }

            var filtered = query.ToList();

            FeeStructures = new ObservableCollection<FeeStructureRecordViewModel>(filtered);
            TotalRecords = filtered.Count;
            // Counts the distinct positive fee type ids among visible rows: ids 3, 3, 5 and 0 give
            // 2.
            ActiveFeeTypes = filtered
                .Select(x => x.FeeTypeId)
                .Where(x => x > 0)
                .Distinct()
                .Count();

            StatusMessage = $"Showing {TotalRecords} fee structure(s).";
        }

        /// <summary>
        /// Blanks every filter, including status, so unlike the initial ACTIVE filter this also
        /// shows inactive rows.
        /// </summary>
        private void ClearFilters()
        {
            CurrentSearchText = "";
            SelectedYear = "";
            SelectedTerm = "";
            SelectedClass = "";
            SelectedFeeType = "";
            SelectedStatus = "";
            SelectedSection = "";

            ApplyFilters();
        }

        private void ReloadFilterLists()
        {

        }
        /// <summary>
        /// Removing the handler before adding it keeps it attached only once, even if a row is
        /// watched twice.
        /// </summary>
        private void WatchRow(FeeStructureRecordViewModel row)
        {
            row.PropertyChanged -= FeeStructureRow_PropertyChanged;
            row.PropertyChanged += FeeStructureRow_PropertyChanged;
        }

        /// <summary>
        /// When a row's fee type changes to a positive id, copies that type's trimmed name into
        /// FeeName. An unknown id, or a name that is already equal, leaves FeeName as it is.
        /// </summary>
        private void FeeStructureRow_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (sender is not FeeStructureRecordViewModel row)
                return;

            if (e.PropertyName == nameof(FeeStructureRecordViewModel.FeeTypeId) && row.FeeTypeId > 0)
            {
                var feeName = GetFeeNameForId(row.FeeTypeId);

                if (!string.IsNullOrWhiteSpace(feeName) && row.FeeName != feeName)
                {
                    row.FeeName = feeName;
                }
            }
        }

        /// <summary>
        /// Returns null when the id is not among the loaded active fee types.
        /// </summary>
        private string? GetFeeNameForId(int feeTypeId)
        {
            return FeeTypes.FirstOrDefault(x => x.FeeTypeId == feeTypeId)?.FeeName?.Trim();
        }
        /// <summary>
        /// Builds the class picker from PickerDataService.Classes according to the level toggles,
        /// matching on the upper-cased class name.
        /// </summary>
        private void RefreshFilteredClasses()
        {
            var allClasses = PickerDataService.Classes.ToList();

            var result = new List<string>();

            foreach (var cls in allClasses)
            {
                // Blank entries are kept whatever the toggles, so the picker keeps its empty
                // choice.
                if (string.IsNullOrWhiteSpace(cls))
                {
                    result.Add(cls);
                    continue;
                }

                var upper = cls.ToUpperInvariant();

                bool isMatch = false;

                // Example: with only Primary on, "Primary 3" becomes "PRIMARY 3", starts with
                // PRIMARY and is kept, while "Baby" and "Senior 1" are dropped.
                if (IsNurserySelected && upper == "NURSERY")
                    isMatch = true;

                else if (IsKindergartenSelected &&
                        (upper == "BABY" || upper == "MIDDLE" || upper == "TOP"))
                    isMatch = true;

                else if (IsPrimarySelected && upper.StartsWith("PRIMARY"))
                    isMatch = true;

                else if (IsSecondarySelected && upper.StartsWith("SENIOR"))
                    isMatch = true;

                else if (IsTertiarySelected && upper == "TERTIARY")
                    isMatch = true;

                else if (IsUniversitySelected && upper == "UNIVERSITY")
                    isMatch = true;

                // fallback: if nothing selected → show all
                if (!IsNurserySelected &&
                    !IsKindergartenSelected &&
                    !IsPrimarySelected &&
                    !IsSecondarySelected &&
                    !IsTertiarySelected &&
                    !IsUniversitySelected)
                {
                    // With every toggle off, every class is kept.
                    isMatch = true;
                }

                if (isMatch)
                    result.Add(cls);
            }

            FilteredClasses = new ObservableCollection<string>(result);

            // clear invalid selection
            if (!string.IsNullOrWhiteSpace(SelectedClass) &&
                !result.Contains(SelectedClass))
            {
                // The check is an exact, case-sensitive lookup in the new list; a selected class
                // that is no longer offered is reset to blank.
                SelectedClass = "";
            }
        }

        /// <summary>
        /// Creates an unsaved row with id zero, seeded from the current pickers or the picker
        /// defaults, and flags it dirty so SaveDataAsync will create it.
        /// </summary>
        private void AddNew()
        {
            // The loading flag stops the seeding assignments from marking the row dirty; IsDirty
            // is then set once at the end.
            var row = new FeeStructureRecordViewModel { IsLoadingRow = true };
            row.AcademicYear = string.IsNullOrWhiteSpace(SelectedYear) ? PickerDataService.DefaultYear : SelectedYear;
            row.Term = string.IsNullOrWhiteSpace(SelectedTerm) ? PickerDataService.DefaultTerm : SelectedTerm;
            row.Section = string.IsNullOrWhiteSpace(SelectedSection) ? "ALL" : SelectedSection;
            row.FeeTypeId = 0;
            row.FeeName = "";
            row.Class = SelectedClass;
            row.Description = "";
            row.Amount = 0;
            row.DueDate = DateTime.Today;
            row.IsOptional = false;
            row.Status = "ACTIVE";
            row.Username = Environment.UserName;
            row.ModifiedDate = DateTime.Now;
            row.IsLoadingRow = false;
            row.IsDirty = true;

            // The row is watched only after seeding, so the FeeTypeId assignment above does not
            // trigger a name lookup.
            WatchRow(row);

            // Inserted at the top of the master list. Because its fee name and description are
            // blank, search text or a fee type filter can hide it from view while it stays
            // selected and still gets saved.
            _allFeeStructures.Insert(0, row);
            ApplyFilters();

            SelectedFeeStructure = row;
            StatusMessage = "New fee structure row added.";
        }
        /// <summary>
        /// Removes the row from the master list only; no API call is made. Since the row is gone
        /// from the master list, a later save never sends it, and a reload brings back stored rows.
        /// </summary>
        private void DeleteSelected()
        {
            if (SelectedFeeStructure == null)
            {
                StatusMessage = "Select a fee structure to delete.";
                return;
            }

            _allFeeStructures.Remove(SelectedFeeStructure);
            ApplyFilters();

            StatusMessage = "Selected fee structure removed locally. Connect delete API if you want database delete.";
        }

        /// <summary>
        /// Assigns the fields while IsLoadingRow is set and returns the row clean. Null strings
        /// become empty, and a blank status or section becomes ACTIVE or ALL.
        /// </summary>
        private FeeStructureRecordViewModel MapDtoToRow(FeeStructureDTO dto)
        {
            var row = new FeeStructureRecordViewModel { IsLoadingRow = true };
            row.FeeStructureId = dto.FeeStructureId;
            row.AcademicYear = dto.AcademicYear ?? "";
            row.Term = dto.Term ?? "";
            row.Class = dto.Class ?? "";
            row.FeeTypeId = dto.FeeTypeId;
            row.FeeName = dto.FeeName ?? "";
            row.Description = dto.Description ?? "";
            row.Amount = dto.Amount;
            row.DueDate = dto.DueDate;
            row.IsOptional = dto.IsOptional;
            row.Status = string.IsNullOrWhiteSpace(dto.Status) ? "ACTIVE" : dto.Status;
            row.Section = string.IsNullOrWhiteSpace(dto.Section) ? "ALL" : dto.Section;
            row.Username = dto.Username ?? "";
            row.ModifiedDate = dto.ModifiedDate;
            row.IsLoadingRow = false;
            row.IsDirty = false;

            WatchRow(row);

            return row;
        }

        /// <summary>
        /// Trims the text fields and fills in defaults. The fee name sent comes from FeeTypes when
        /// the id is known there, overriding the row's own name, and Description stays null if the
        /// row's is null.
        /// </summary>
        private FeeStructureDTO MapRowToDto(FeeStructureRecordViewModel row)
        {
            return new FeeStructureDTO
            {
                FeeStructureId = row.FeeStructureId,
                AcademicYear = row.AcademicYear?.Trim() ?? "",
                Term = row.Term?.Trim() ?? "",
                Class = row.Class?.Trim() ?? "",
                Section = string.IsNullOrWhiteSpace(row.Section) ? "ALL" : row.Section.Trim(),
                FeeTypeId = row.FeeTypeId,
                FeeName = GetFeeNameForId(row.FeeTypeId) ?? row.FeeName ?? "",
                Description = row.Description?.Trim(),
                Amount = row.Amount,
                DueDate = row.DueDate,
                IsOptional = row.IsOptional,
                Status = string.IsNullOrWhiteSpace(row.Status) ? "ACTIVE" : row.Status.Trim(),
                Username = string.IsNullOrWhiteSpace(row.Username) ? Environment.UserName : row.Username.Trim(),
                ModifiedDate = row.ModifiedDate
            };
        }
        /// <summary>
        /// Checks fields in order and stops at the first failure with a warning box, so the user
        /// sees one problem per save attempt.
        /// </summary>
        private bool ValidateRow(FeeStructureRecordViewModel row)
        {
            if (string.IsNullOrWhiteSpace(row.AcademicYear))
            {
                MessageBox.Show("Academic Year is required.", "Validation", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            if (string.IsNullOrWhiteSpace(row.Term))
            {
                MessageBox.Show("Term is required.", "Validation", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            if (string.IsNullOrWhiteSpace(row.Class))
            {
                MessageBox.Show("Class is required.", "Validation", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            if (row.FeeTypeId <= 0)
            {
                MessageBox.Show("Fee Type is required.", "Validation", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            // A blank fee name is first filled from FeeTypes before the row is rejected; this
            // changes the row itself.
            if (string.IsNullOrWhiteSpace(row.FeeName))
            {
                var selectedFeeName = GetFeeNameForId(row.FeeTypeId);

                if (!string.IsNullOrWhiteSpace(selectedFeeName))
                {
                    row.FeeName = selectedFeeName;
                }

                if (string.IsNullOrWhiteSpace(row.FeeName))
                {
                    MessageBox.Show("Fee Name is required.", "Validation", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }

            // Zero is accepted; only negative amounts are refused.
            if (row.Amount < 0)
            {
                MessageBox.Show("Amount cannot be negative.", "Validation", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            if (string.IsNullOrWhiteSpace(row.Section))
            {
                MessageBox.Show("Section is required.", "Validation", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            if (row.FeeTypeId <= 0)
            {
                MessageBox.Show("Fee Type is required.", "Validation", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            return true;
        }
        /// <summary>
        /// A null or blank field never matches, whatever the search; callers pass an already
        /// trimmed search.
        /// </summary>
        private static bool Contains(string? value, string search)
        {
            return !string.IsNullOrWhiteSpace(value)
                && value.Contains(search, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Both sides are trimmed before an ordinal, case-insensitive comparison, so " term 1 "
        /// equals "TERM 1".
        /// </summary>
        private static bool EqualsText(string? value, string? selected)
        {
            return string.Equals(
                value?.Trim(),
                selected?.Trim(),
                StringComparison.OrdinalIgnoreCase);
        }
    }
}
