/*
 * Backs a fee type maintenance screen. It loads fee types from the finance API into a master list,
 * shows a filtered copy in the grid, and sends new or edited rows back one at a time. _allFeeTypes
 * is the master list that load, add, save and delete change. FeeTypes is rebuilt from it by
 * ApplyFilters after each of those, and again whenever the search text or status filter changes.
 * Rows track their own edits, so SaveAsync picks up dirty or never-saved rows and copies the
 * server's reply back with dirty tracking muted. A separate set of school-level flags narrows the
 * class picker list taken from PickerDataService.
 */
using ObvoTix.DTOs.Finance;
using ObvoTix.Services;
using ObvoTix.Services.Finance;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace ObvoTix.ViewModels.Finance
{
    public class FeeTypeViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Created once per view model, and every load, create, update and delete call goes through
        /// this client.
        /// </summary>
        private readonly FinanceApiClient _api = FinanceApiClient.CreateDefault();

        public PickerDataService PickerDataService { get; } = new PickerDataService();

        private string _selectedYear = "";
        private string _selectedTerm = "";
        private string _selectedClass = "";

        /// <summary>
        /// These level flags feed RefreshFilteredClasses. Only the secondary level starts selected,
        /// so the first class list holds only classes whose names begin with SENIOR.
        /// </summary>
        private ObservableCollection<string> _filteredClasses = new ObservableCollection<string>();
        private bool _isNurserySelected;
        private bool _isKindergartenSelected;
        private bool _isPrimarySelected;
        private bool _isSecondarySelected = true;
        private bool _isTertiarySelected;
        private bool _isUniversitySelected;

        /// <summary>
        /// ApplyFilters matches "ACTIVE" and "INACTIVE" exactly. Any other value, including "All",
        /// leaves the rows unfiltered by status.
        /// </summary>
        public ObservableCollection<string> StatusOptions { get; } = new ObservableCollection<string>
        {
            "All", "ACTIVE", "INACTIVE"
        };

        /// <summary>
        /// Master list of every row held in memory, including rows the current filters hide. Saving
        /// scans this list, so edits to hidden rows are saved too.
        /// </summary>
        private ObservableCollection<FeeTypeRecordViewModel> _allFeeTypes =
            new ObservableCollection<FeeTypeRecordViewModel>();

        /// <summary>
        /// Filtered view bound to the grid. It is replaced wholesale and never edited in place.
        /// </summary>
        private ObservableCollection<FeeTypeRecordViewModel> _feeTypes =
            new ObservableCollection<FeeTypeRecordViewModel>();

        private FeeTypeRecordViewModel? _selectedFeeType;

        private string _statusMessage = "Ready";
        private bool _isLoading;

        private string _selectedStatus = "All";
        private string _currentSearchText = "";

        public FeeTypeViewModel()
        {
            // The defaults come from PickerDataService. The class list is built here because it
            // depends only on the level flags.
            SelectedYear = PickerDataService.DefaultYear;
            SelectedTerm = PickerDataService.DefaultTerm;
            RefreshFilteredClasses();

            // Load and Refresh run the same reload. The data commands are offered only while no
            // operation is running, and Delete also needs a selected row.
            LoadCommand = new RelayCommand(async () => await LoadAsync(), () => !IsLoading);
            RefreshCommand = new RelayCommand(async () => await LoadAsync(), () => !IsLoading);
            AddCommand = new RelayCommand(AddNew, () => !IsLoading);
            SaveCommand = new RelayCommand(async () => await SaveAsync(), () => !IsLoading);
            DeleteCommand = new RelayCommand(async () => await DeleteAsync(), () => !IsLoading && SelectedFeeType != null);

            SearchCommand = new RelayCommand(ApplyFilters);
            ApplyFiltersCommand = new RelayCommand(ApplyFilters);
            ClearFiltersCommand = new RelayCommand(ClearFilters);
        }

        /// <summary>
        /// ApplyFilters assigns a new collection, so this setter is where the record counts get
        /// their change notices. Editing a row's IsActive in place does not update ActiveFeeTypes
        /// until the next filter pass.
        /// </summary>
        public ObservableCollection<FeeTypeRecordViewModel> FeeTypes
        {
            get => _feeTypes;
            set
            {
                _feeTypes = value;
                OnPropertyChanged(nameof(FeeTypes));
                OnPropertyChanged(nameof(TotalRecords));
                OnPropertyChanged(nameof(ActiveFeeTypes));
            }
        }

        public FeeTypeRecordViewModel? SelectedFeeType
        {
            get => _selectedFeeType;
            set
            {
                _selectedFeeType = value;
                OnPropertyChanged(nameof(SelectedFeeType));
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

        /// <summary>
        /// IsNotLoading is derived from this value, so this setter raises a change notice for it as
        /// well.
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
                OnPropertyChanged(nameof(IsNotLoading));
            }
        }

        public bool IsNotLoading => !IsLoading;
        public bool IsFilterVisible => true;

        public string SelectedYear
        {
            get => _selectedYear;
            set
            {
                if (_selectedYear == value) return;
                _selectedYear = value;
                OnPropertyChanged(nameof(SelectedYear));
            }
        }

        public string SelectedTerm
        {
            get => _selectedTerm;
            set
            {
                if (_selectedTerm == value) return;
                _selectedTerm = value;
                OnPropertyChanged(nameof(SelectedTerm));
            }
        }

        public string SelectedClass
        {
            get => _selectedClass;
            set
            {
                if (_selectedClass == value) return;
                _selectedClass = value;
                OnPropertyChanged(nameof(SelectedClass));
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

        /// <summary>
        /// Each level setter rebuilds the class list on every assignment, even when the value does
        /// not change.
        /// </summary>
        public bool IsNurserySelected
        {
            get => _isNurserySelected;
            set
            {
                _isNurserySelected = value;
                OnPropertyChanged(nameof(IsNurserySelected));
                RefreshFilteredClasses();
            }
        }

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

        /// <summary>
        /// Changing the status or the search text refilters at once. Assigning the same value is
        /// ignored.
        /// </summary>
        public string SelectedStatus
        {
            get => _selectedStatus;
            set
            {
                if (_selectedStatus == value) return;
                _selectedStatus = value;
                OnPropertyChanged(nameof(SelectedStatus));
                ApplyFilters();
            }
        }

        public string CurrentSearchText
        {
            get => _currentSearchText;
            set
            {
                if (_currentSearchText == value) return;
                _currentSearchText = value;
                OnPropertyChanged(nameof(CurrentSearchText));
                ApplyFilters();
            }
        }

        /// <summary>
        /// Both counts come from the filtered FeeTypes, not from the master list.
        /// </summary>
        public int TotalRecords => FeeTypes?.Count ?? 0;
        public int ActiveFeeTypes => FeeTypes?.Count(x => x.IsActive) ?? 0;

        public ICommand LoadCommand { get; }
        public ICommand RefreshCommand { get; }
        public ICommand AddCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand DeleteCommand { get; }
        public ICommand SearchCommand { get; }
        public ICommand ApplyFiltersCommand { get; }
        public ICommand ClearFiltersCommand { get; }

        /// <summary>
        /// Replaces the whole master list with the server's rows, so unsaved local rows and edits
        /// are dropped. Errors appear in both StatusMessage and a dialog, and IsLoading is reset in
        /// every case.
        /// </summary>
        public async Task LoadAsync()
        {
            try
            {
                IsLoading = true;
                StatusMessage = "Loading fee types...";

                var rows = await _api.GetFeeTypesAsync();
                // MapDtoToRow returns rows with IsDirty false, so a fresh load starts with nothing
                // to save.
                var mapped = rows.Select(MapDtoToRow).ToList();

                _allFeeTypes = new ObservableCollection<FeeTypeRecordViewModel>(mapped);
                ApplyFilters();

                // This counts the rows still visible after filtering, which can be fewer than were
                // loaded.
                StatusMessage = $"Loaded {FeeTypes.Count} fee type(s).";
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
        /// New rows have FeeTypeId 0, which SaveAsync treats as a create. IsDirty is set last in
        /// the initializer, so the row is marked for saving whatever the earlier setters did.
        /// </summary>
        private void AddNew()
        {
            var row = new FeeTypeRecordViewModel
            {
                FeeCode = "",
                FeeName = "",
                Description = "",
                IsOptional = false,
                IsActive = true,
                Username = Environment.UserName,
                ModifiedDate = DateTime.Now,
                IsDirty = true
            };

            // The row goes to the top of the master list, so it becomes the first grid row and
            // gets selected unless a filter hides it. With the "INACTIVE" status filter the new
            // active row is hidden, and the first visible row, if any, is selected instead.
            _allFeeTypes.Insert(0, row);
            ApplyFilters();
            SelectedFeeType = FeeTypes.FirstOrDefault();
            StatusMessage = "New fee type added.";
        }

        /// <summary>
        /// Saves rows one by one in master-list order. Rows with id 0 are created and the rest are
        /// updated, and each row is then rewritten from the server's reply.
        /// </summary>
        private async Task SaveAsync()
        {
            try
            {
                // A row with id 0 is included even when its IsDirty flag is false, so a new row is
                // never left out of a save.
                var dirtyRows = _allFeeTypes
                    .Where(x => x.IsDirty || x.FeeTypeId == 0)
                    .ToList();

                // This returns before IsLoading is set, so nothing shows as busy when there is
                // nothing to send.
                if (!dirtyRows.Any())
                {
                    StatusMessage = "No changes to save.";
                    return;
                }

                IsLoading = true;
                StatusMessage = "Saving fee types...";

                foreach (var row in dirtyRows)
                {
                    // A failed check stops the whole save at this row. Rows earlier in the list
                    // have already been sent and marked clean, while this row and later ones stay
                    // dirty. The finally block still clears IsLoading.
                    if (!ValidateRow(row))
                        return;

                    var dto = MapRowToDto(row);

                    // Example: a row loaded with id 12 and then edited goes to UpdateFeeTypeAsync.
                    // A row added by AddNew has id 0, so it goes to CreateFeeTypeAsync and takes
                    // its new id from the reply below.
                    FeeTypeDTO saved = row.FeeTypeId == 0
                        ? await _api.CreateFeeTypeAsync(dto)
                        : await _api.UpdateFeeTypeAsync(dto);

                    // Muting dirty tracking stops the setters below from re-marking the row while
                    // server values are copied in. IsDirty is then cleared explicitly before
                    // tracking is turned back on.
                    row.IsLoadingRow = true;

                    row.FeeTypeId = saved.FeeTypeId;
                    row.FeeCode = saved.FeeCode ?? "";
                    row.FeeName = saved.FeeName ?? "";
                    row.Description = saved.Description ?? "";
                    row.IsOptional = saved.IsOptional;
                    row.IsActive = saved.IsActive;
                    row.ModifiedDate = saved.ModifiedDate;
                    row.Username = saved.Username ?? Environment.UserName;

                    row.IsDirty = false;
                    row.IsLoadingRow = false;
                }

                // The grid is refiltered because saved values, such as IsActive or a trimmed name,
                // can change which rows match.
                ApplyFilters();
                StatusMessage = $"Saved {dirtyRows.Count} fee type(s).";
            }
            catch (Exception ex)
            {
                StatusMessage = ex.Message;
                MessageBox.Show(ex.Message, "Save Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Asks for confirmation, then removes the selected row. Only rows with a positive id are
        /// sent to the API for deletion. An unsaved row with id 0 is just dropped from the master
        /// list.
        /// </summary>
        private async Task DeleteAsync()
        {
            try
            {
                if (SelectedFeeType == null)
                {
                    StatusMessage = "Select a fee type to delete.";
                    return;
                }

                var confirm = MessageBox.Show(
                    $"Delete fee type '{SelectedFeeType.FeeName}'?",
                    "Confirm Delete",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning);

                if (confirm != MessageBoxResult.Yes)
                    return;

                IsLoading = true;

                if (SelectedFeeType.FeeTypeId > 0)
                    await _api.DeleteFeeTypeAsync(SelectedFeeType.FeeTypeId);

                // The row is removed locally only after the API call returns. If the call throws,
                // the catch shows the error and the row stays.
                _allFeeTypes.Remove(SelectedFeeType);
                SelectedFeeType = null;
                ApplyFilters();

                StatusMessage = "Fee type deleted.";
            }
            catch (Exception ex)
            {
                StatusMessage = ex.Message;
                MessageBox.Show(ex.Message, "Delete Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Builds the grid list from the master list. The trimmed search text must appear, ignoring
        /// case, in the code, name or description, and the status filter then keeps only active or
        /// only inactive rows. Example: the search " fee " with status "ACTIVE" keeps an active row
        /// named "School Fees" and drops an inactive one.
        /// </summary>
        private void ApplyFilters()
        {
            IEnumerable<FeeTypeRecordViewModel> filtered = _allFeeTypes;

            if (!string.IsNullOrWhiteSpace(CurrentSearchText))
            {
                var search = CurrentSearchText.Trim();
                filtered = filtered.Where(x =>
                    Contains(x.FeeCode, search) ||
                    Contains(x.FeeName, search) ||
                    Contains(x.Description, search));
            }

            if (SelectedStatus == "ACTIVE")
                filtered = filtered.Where(x => x.IsActive);

            if (SelectedStatus == "INACTIVE")
                filtered = filtered.Where(x => !x.IsActive);

            // The new collection is assigned through the FeeTypes setter, which raises the change
            // notices for the grid and both counts.
            FeeTypes = new ObservableCollection<FeeTypeRecordViewModel>(filtered);
        }

        /// <summary>
        /// Each assignment refilters only when its value changes, so the explicit call makes sure
        /// the grid is rebuilt even if neither filter was set.
        /// </summary>
        private void ClearFilters()
        {
            CurrentSearchText = "";
            SelectedStatus = "All";
            ApplyFilters();
            StatusMessage = "Filters cleared.";
        }

        /// <summary>
        /// Rebuilds the class picker list from PickerDataService.Classes, skipping blank names and
        /// comparing in upper case. A class shows if any selected level matches it. With no level
        /// selected, every non-blank class shows. Example: with only secondary selected, "Senior 2"
        /// is kept and "Primary 5" is not.
        /// </summary>
        private void RefreshFilteredClasses()
        {
            var list = new List<string>();

            foreach (var item in PickerDataService.Classes)
            {
                if (string.IsNullOrWhiteSpace(item))
                    continue;

                var value = item.ToUpperInvariant();
                bool show = false;

                if (IsNurserySelected && value == "NURSERY")
                    show = true;

                if (IsKindergartenSelected &&
                    (value == "BABY" || value == "MIDDLE" || value == "TOP"))
                    show = true;

                if (IsPrimarySelected && value.StartsWith("PRIMARY"))
                    show = true;

                if (IsSecondarySelected && value.StartsWith("SENIOR"))
                    show = true;

                if (IsTertiarySelected && value == "TERTIARY")
                    show = true;

                if (IsUniversitySelected && value == "UNIVERSITY")
                    show = true;

                // When no level is chosen, the list falls back to all classes rather than an empty
                // one.
                if (!IsNurserySelected &&
                    !IsKindergartenSelected &&
                    !IsPrimarySelected &&
                    !IsSecondarySelected &&
                    !IsTertiarySelected &&
                    !IsUniversitySelected)
                {
                    show = true;
                }

                if (show)
                    list.Add(item);
            }

            FilteredClasses = new ObservableCollection<string>(list);

            // Keeps SelectedClass valid. If it is blank or no longer listed, it moves to the first
            // listed class, or to an empty string when the list is empty.
            if (string.IsNullOrWhiteSpace(SelectedClass) || !FilteredClasses.Contains(SelectedClass))
                SelectedClass = FilteredClasses.FirstOrDefault() ?? "";
        }

        /// <summary>
        /// A row needs a non-blank code and name. The first missing one is reported in a dialog,
        /// and the false result stops the save.
        /// </summary>
        private bool ValidateRow(FeeTypeRecordViewModel row)
        {
            if (string.IsNullOrWhiteSpace(row.FeeCode))
            {
                MessageBox.Show("Fee Code is required.", "Validation", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            if (string.IsNullOrWhiteSpace(row.FeeName))
            {
                MessageBox.Show("Fee Name is required.", "Validation", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The initializer runs in order. The earlier setters can mark the new row dirty, and the
        /// later IsDirty = false clears that, so loaded rows start clean.
        /// </summary>
        private FeeTypeRecordViewModel MapDtoToRow(FeeTypeDTO dto)
        {
            return new FeeTypeRecordViewModel
            {
                FeeTypeId = dto.FeeTypeId,
                FeeCode = dto.FeeCode ?? "",
                FeeName = dto.FeeName ?? "",
                Description = dto.Description ?? "",
                IsOptional = dto.IsOptional,
                IsActive = dto.IsActive,
                ModifiedDate = dto.ModifiedDate,
                Username = dto.Username ?? "",
                IsDirty = false,
                IsLoadingRow = false
            };
        }

        /// <summary>
        /// Trims the text fields and stamps the current local time rather than the row's date. A
        /// blank username falls back to the current operating system user name.
        /// </summary>
        private FeeTypeDTO MapRowToDto(FeeTypeRecordViewModel row)
        {
            return new FeeTypeDTO
            {
                FeeTypeId = row.FeeTypeId,
                FeeCode = row.FeeCode?.Trim() ?? "",
                FeeName = row.FeeName?.Trim() ?? "",
                Description = row.Description?.Trim() ?? "",
                IsOptional = row.IsOptional,
                IsActive = row.IsActive,
                ModifiedDate = DateTime.Now,
                Username = string.IsNullOrWhiteSpace(row.Username) ? Environment.UserName : row.Username.Trim()
            };
        }

        /// <summary>
        /// A null or whitespace field never matches. Otherwise the match ignores case, so "ADM"
        /// finds "Admission".
        /// </summary>
        private static bool Contains(string value, string search)
        {
            return !string.IsNullOrWhiteSpace(value) &&
                   value.Contains(search, StringComparison.OrdinalIgnoreCase);
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
