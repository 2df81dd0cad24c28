/*
 * Lets a WPF view list subject papers and their scored components, filter the papers, and create,
 * edit and delete both kinds of record through PaperApiClient. LoadDataAsync fills three master
 * collections from the API, and the two filters and the selected paper derive display collections
 * from them by copying. Bound commands drive the create, edit and delete flows. A save first
 * updates the local collection, then reloads everything from the API, then puts back any failure
 * message that the reload overwrote. Edit mode for an existing record starts only through
 * EditPaper or EditComponent, which copy the record's values into the Edit* fields that the save
 * methods read back.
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
using ObvoTix.Models.Assessment;
using ObvoTix.Services;

namespace ObvoTix.ViewModels.Assessment
{
    /// <summary>
    /// ViewModel for managing Subject Papers (e.g., Paper 1, Paper 2, Paper 3)
    /// and their Components (e.g., Essay, MCQ, Practical)
    /// </summary>
    public class PaperViewModel : INotifyPropertyChanged
    {
        // ========== API Client ==========
        private readonly PaperApiClient _api = PaperApiClient.CreateDefault();

        // ========== Collections ==========
        private ObservableCollection<SubjectPaper> _subjectPapers = new ObservableCollection<SubjectPaper>();
        /// <summary>
        /// Full, unfiltered paper list. Every filter and ClearFilter rebuilds FilteredSubjectPapers
        /// from this collection, so it must hold all papers. The setter raises a change
        /// notification because loads replace the whole instance instead of editing it in place.
        /// </summary>
        public ObservableCollection<SubjectPaper> SubjectPapers
        {
            get => _subjectPapers;
            set { _subjectPapers = value; OnPropertyChanged(); }
        }

        private ObservableCollection<PaperComponent> _allComponents = new ObservableCollection<PaperComponent>();
        /// <summary>
        /// Components of every paper. SelectedPaperComponents is a filtered copy of this collection
        /// by PaperId, so replacing this collection does not update that copy by itself.
        /// </summary>
        public ObservableCollection<PaperComponent> AllComponents
        {
            get => _allComponents;
            set { _allComponents = value; OnPropertyChanged(); }
        }

        private ObservableCollection<PaperComponent> _selectedPaperComponents = new ObservableCollection<PaperComponent>();
        public ObservableCollection<PaperComponent> SelectedPaperComponents
        {
            get => _selectedPaperComponents;
            set { _selectedPaperComponents = value; OnPropertyChanged(); }
        }

        // ========== Selected Items ==========
        private SubjectPaper _selectedPaper;
        /// <summary>
        /// Setting a paper rebuilds SelectedPaperComponents from AllComponents. Setting null
        /// empties that list.
        /// </summary>
        public SubjectPaper SelectedPaper
        {
            get => _selectedPaper;
            set
            {
                _selectedPaper = value;
                OnPropertyChanged();
                LoadSelectedPaperComponents();
            }
        }

        private PaperComponent _selectedComponent;
        public PaperComponent SelectedComponent
        {
            get => _selectedComponent;
            set { _selectedComponent = value; OnPropertyChanged(); }
        }

        // ========== Status ==========
        private string _statusMessage = "Ready";
        public string StatusMessage
        {
            get => _statusMessage;
            set { _statusMessage = value; OnPropertyChanged(); }
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set { _isLoading = value; OnPropertyChanged(); }
        }

        private bool _isEditingPaper;
        public bool IsEditingPaper
        {
            get => _isEditingPaper;
            set { _isEditingPaper = value; OnPropertyChanged(); }
        }

        private bool _isEditingComponent;
        public bool IsEditingComponent
        {
            get => _isEditingComponent;
            set { _isEditingComponent = value; OnPropertyChanged(); }
        }

        // ========== Edit Fields - Paper ==========
        private int _editPaperId;
        public int EditPaperId
        {
            get => _editPaperId;
            set { _editPaperId = value; OnPropertyChanged(); }
        }

        private string _editSubjectCode = "";
        public string EditSubjectCode
        {
            get => _editSubjectCode;
            // Raising CanExecuteChanged asks WPF to query SavePaperCommand's CanSavePaper again,
            // so the save button enables or disables as the user types. The null-conditional keeps
            // the setter from throwing if it runs before the constructor assigns the command.
            set { _editSubjectCode = value; OnPropertyChanged(); ((RelayCommand)SavePaperCommand)?.RaiseCanExecuteChanged(); }
        }

        private string _editPaperName = "";
        public string EditPaperName
        {
            get => _editPaperName;
            set { _editPaperName = value; OnPropertyChanged(); ((RelayCommand)SavePaperCommand)?.RaiseCanExecuteChanged(); }
        }

        private int _editPaperOrder = 1;
        public int EditPaperOrder
        {
            get => _editPaperOrder;
            set { _editPaperOrder = value; OnPropertyChanged(); }
        }

        private bool _editIsActive = true;
        public bool EditIsActive
        {
            get => _editIsActive;
            set { _editIsActive = value; OnPropertyChanged(); }
        }

        // ========== Edit Fields - Component ==========
        private int _editComponentId;
        public int EditComponentId
        {
            get => _editComponentId;
            set { _editComponentId = value; OnPropertyChanged(); }
        }

        private int _editComponentPaperId;
        public int EditComponentPaperId
        {
            get => _editComponentPaperId;
            set { _editComponentPaperId = value; OnPropertyChanged(); }
        }

        private string _editComponentCode = "";
        public string EditComponentCode
        {
            get => _editComponentCode;
            set { _editComponentCode = value; OnPropertyChanged(); ((RelayCommand)SaveComponentCommand)?.RaiseCanExecuteChanged(); }
        }

        private decimal _editMaxScore = 100;
        /// <summary>
        /// Starts at 100 and goes back to 100 for each new component. CanSaveComponent rejects zero
        /// or negative values.
        /// </summary>
        public decimal EditMaxScore
        {
            get => _editMaxScore;
            set { _editMaxScore = value; OnPropertyChanged(); ((RelayCommand)SaveComponentCommand)?.RaiseCanExecuteChanged(); }
        }

        private bool _editComponentIsActive = true;
        public bool EditComponentIsActive
        {
            get => _editComponentIsActive;
            set { _editComponentIsActive = value; OnPropertyChanged(); }
        }

        private ObservableCollection<System.ComponentModel.Component> _components;
        public ObservableCollection<System.ComponentModel.Component> Components
        {
            get => _components;
            set { _components = value; OnPropertyChanged(); }
        }

        // ========== Reference Data for Dropdowns ==========
        private ObservableCollection<Subject> _subjectCategories = new ObservableCollection<Subject>();
        public ObservableCollection<Subject> SubjectCategories
        {
            get => _subjectCategories;
            set { _subjectCategories = value; OnPropertyChanged(); }
        }

        // Filtered collection for display
        private ObservableCollection<SubjectPaper> _filteredSubjectPapers = new ObservableCollection<SubjectPaper>();
        /// <summary>
        /// The collection the paper grid shows. LoadDataAsync, the two filters, ClearFilter and
        /// DeletePaperAsync all write to it.
        /// </summary>
        public ObservableCollection<SubjectPaper> FilteredSubjectPapers
        {
            get => _filteredSubjectPapers;
            set { _filteredSubjectPapers = value; OnPropertyChanged(); }
        }

        private Subject _selectedSubjectCategory;
        /// <summary>
        /// Setting this filters by subject code. The filter starts from all papers, so it discards
        /// any school-level filter applied before it.
        /// </summary>
        public Subject SelectedSubjectCategory
        {
            get => _selectedSubjectCategory;
            set
            {
                _selectedSubjectCategory = value;
                OnPropertyChanged();
                FilterPapersBySubject();
            }
        }

        /// <summary>
        /// "ALL" means no school-level filter. The other entries are compared directly with
        /// Subject.SchoolLevel.
        /// </summary>
        public string[] SchoolLevels { get; } = new[] { "ALL", "NURSERY", "PRIMARY", "O-LEVEL", "A-LEVEL", "UNIVERSITY" };

        private string _selectedSchoolLevel = "ALL";
        /// <summary>
        /// Setting this filters by school level. Like the subject filter, it starts from the full
        /// list, so the most recently set filter decides what is shown.
        /// </summary>
        public string SelectedSchoolLevel
        {
            get => _selectedSchoolLevel;
            set
            {
                _selectedSchoolLevel = value;
                OnPropertyChanged();
                FilterPapersBySchoolLevel();
            }
        }

        // ========== Commands ==========
        public ICommand LoadDataCommand { get; }
        public ICommand NewPaperCommand { get; }
        public ICommand SavePaperCommand { get; }
        public ICommand CancelPaperCommand { get; }
        public ICommand DeletePaperCommand { get; }
        public ICommand NewComponentCommand { get; }
        public ICommand SaveComponentCommand { get; }
        public ICommand CancelComponentCommand { get; }
        public ICommand DeleteComponentCommand { get; }
        public ICommand RefreshCommand { get; }
        public ICommand ClearFilterCommand { get; }

        // ========== Constructor ==========
        public PaperViewModel()
        {
            // The async lambdas bind to the Func<object?, Task> constructor of RelayCommand, so
            // Execute starts the task and returns without waiting for it.
            LoadDataCommand = new RelayCommand(async _ => await LoadDataAsync());
            NewPaperCommand = new RelayCommand(_ => StartNewPaper());
            SavePaperCommand = new RelayCommand(async _ => await SavePaperAsync(), _ => CanSavePaper());
            CancelPaperCommand = new RelayCommand(_ => CancelPaperEdit());
            // The row item arrives as the command parameter. The command is enabled only when that
            // item is non-null.
            DeletePaperCommand = new RelayCommand(async p => await DeletePaperAsync(p), p => p != null);
            // Disabled until a paper is selected. WPF re-checks this when CommandManager raises
            // RequerySuggested, because the SelectedPaper setter raises no CanExecuteChanged
            // itself.
            NewComponentCommand = new RelayCommand(_ => StartNewComponent(), _ => SelectedPaper != null);
            SaveComponentCommand = new RelayCommand(async _ => await SaveComponentAsync(), _ => CanSaveComponent());
            CancelComponentCommand = new RelayCommand(_ => CancelComponentEdit());
            DeleteComponentCommand = new RelayCommand(async c => await DeleteComponentAsync(c), c => c != null);
            RefreshCommand = new RelayCommand(async _ => await LoadDataAsync());
            ClearFilterCommand = new RelayCommand(_ => ClearFilter());

            // The task is not awaited, so the constructor returns with empty collections, and they
            // fill in later when the loaded collections replace them.
            LoadDataAsync();
        }

        // ========== Data Loading ==========
        private async Task LoadDataAsync()
        {
            // Loads papers, then components, then subjects, one after another. If a later call
            // throws, the collections already replaced keep their new data, the rest keep their
            // old data, and only the error message is shown.
            try
            {
                IsLoading = true;
                StatusMessage = "Loading papers...";

                // Load subject papers
                var papers = await _api.GetAllSubjectPapersAsync();
                SubjectPapers = new ObservableCollection<SubjectPaper>(papers);
                // Filtered gets a fresh copy of all papers, so any active subject or school-level
                // filter stops applying after every load, even though the selected values stay
                // set.
                FilteredSubjectPapers = new ObservableCollection<SubjectPaper>(papers);

                // Load components
                var components = await _api.GetAllComponentsAsync();
                AllComponents = new ObservableCollection<PaperComponent>(components);

                // Load subjects for dropdown
                var subjects = await _api.GetAllSubjectsAsync();
                SubjectCategories = new ObservableCollection<Subject>(subjects);

                StatusMessage = $"Loaded {papers.Count} papers and {components.Count} components";
            }
            catch (Exception ex)
            {
                StatusMessage = $"Error loading data: {ex.Message}";
            }
            finally
            {
                IsLoading = false;
            }
        }

        private void FilterPapersBySubject()
        {
            // A null category, or one with an empty code, shows every paper. Otherwise the code
            // must match exactly, so "MATH" does not match "math".
            if (SelectedSubjectCategory == null || string.IsNullOrEmpty(SelectedSubjectCategory.SubjectCode))
            {
                FilteredSubjectPapers = new ObservableCollection<SubjectPaper>(SubjectPapers);
            }
            else
            {
                var filtered = SubjectPapers.Where(p => p.SubjectCode == SelectedSubjectCategory.SubjectCode).ToList();
                FilteredSubjectPapers = new ObservableCollection<SubjectPaper>(filtered);
            }
        }

        private void FilterPapersBySchoolLevel()
        {
            if (string.IsNullOrEmpty(SelectedSchoolLevel) || SelectedSchoolLevel == "ALL")
            {
                FilteredSubjectPapers = new ObservableCollection<SubjectPaper>(SubjectPapers);
            }
            else
            {
                // Each paper's subject is looked up by code. A paper whose code has no subject
                // yields null, and null never equals the selected level, so that paper is hidden.
                // For example, with "PRIMARY" selected, a paper coded "XYZ" with no matching
                // subject is dropped.
                var filtered = SubjectPapers.Where(p =>
                {
                    var subject = SubjectCategories.FirstOrDefault(s => s.SubjectCode == p.SubjectCode);
                    return subject?.SchoolLevel == SelectedSchoolLevel;
                }).ToList();
                FilteredSubjectPapers = new ObservableCollection<SubjectPaper>(filtered);
            }
        }

        private void ClearFilter()
        {
            // Each of the first two assignments already triggers its own filter. The final line
            // makes the result not depend on the order in which those filters ran.
            SelectedSubjectCategory = null;
            SelectedSchoolLevel = "ALL";
            FilteredSubjectPapers = new ObservableCollection<SubjectPaper>(SubjectPapers);
        }

        private void LoadSelectedPaperComponents()
        {
            if (SelectedPaper != null)
            {
                // Copies the matching components. Deletes and saves must update this copy
                // separately from AllComponents.
                var components = AllComponents.Where(c => c.PaperId == SelectedPaper.PaperId).ToList();
                SelectedPaperComponents = new ObservableCollection<PaperComponent>(components);
            }
            else
            {
                SelectedPaperComponents = new ObservableCollection<PaperComponent>();
            }
        }

        // ========== Paper CRUD ==========
        private void StartNewPaper()
        {
            EditPaperId = 0;
            EditSubjectCode = "";
            EditPaperName = "";
            EditPaperOrder = 1;
            EditIsActive = true;
            IsEditingPaper = true;
            StatusMessage = "Creating new paper...";
        }

        /// <summary>
        /// Copies the record's values into the edit fields. EditPaperId stays non-zero, which makes
        /// SavePaperAsync update this paper instead of creating a new one.
        /// </summary>
        private void StartEditPaper(SubjectPaper paper)
        {
            EditPaperId = paper.PaperId;
            EditSubjectCode = paper.SubjectCode;
            EditPaperName = paper.PaperName;
            EditPaperOrder = paper.PaperOrder;
            EditIsActive = paper.IsActive;
            IsEditingPaper = true;
            StatusMessage = $"Editing paper: {paper.PaperName}";
        }

        private bool CanSavePaper()
        {
            // Whitespace-only input counts as empty, which matches the Trim applied at save time.
            return !string.IsNullOrWhiteSpace(EditSubjectCode)
                && !string.IsNullOrWhiteSpace(EditPaperName);
        }

        private async Task SavePaperAsync()
        {
            try
            {
                IsLoading = true;
                // Normalises the input. For example, " math " becomes subject code "MATH", and the
                // paper name is only trimmed.
                var paper = new SubjectPaper
                {
                    PaperId = EditPaperId,
                    SubjectCode = EditSubjectCode.Trim().ToUpperInvariant(),
                    PaperName = EditPaperName.Trim(),
                    PaperOrder = EditPaperOrder,
                    IsActive = EditIsActive
                };

                // An id of zero, as set by StartNewPaper, marks a paper that the API has not
                // created yet.
                if (EditPaperId == 0)
                {
                    // Create new
                    var created = await _api.CreateSubjectPaperAsync(paper);
                    if (created != null)
                    {
                        SubjectPapers.Add(created);
                        StatusMessage = "Paper created successfully";
                    }
                    else
                    {
                        StatusMessage = "Failed to create paper";
                    }
                }
                else
                {
                    // Update existing
                    var updated = await _api.UpdateSubjectPaperAsync(EditPaperId, paper);
                    if (updated != null)
                    {
                        // Update in collection
                        var index = SubjectPapers.ToList().FindIndex(p => p.PaperId == EditPaperId);
                        if (index >= 0)
                        {
                            SubjectPapers[index] = updated;
                        }
                        StatusMessage = "Paper updated successfully";
                    }
                    else
                    {
                        StatusMessage = "Failed to update paper";
                    }
                }

                // LoadDataAsync overwrites StatusMessage with its own load summary, so a failure
                // message is saved first and put back afterwards. For example, "Failed to create
                // paper" would otherwise turn into "Loaded 5 papers and 12 components".
                // LoadDataAsync also sets IsLoading to false before this method's finally block
                // runs.
                IsEditingPaper = false;
                var saveStatus = StatusMessage;
                await LoadDataAsync();
                if (saveStatus.StartsWith("Failed")) StatusMessage = saveStatus;
            }
            catch (Exception ex)
            {
                StatusMessage = $"Error saving paper: {ex.Message}";
            }
            finally
            {
                IsLoading = false;
            }
        }

        private void CancelPaperEdit()
        {
            IsEditingPaper = false;
            StatusMessage = "Ready";
        }

        private async Task DeletePaperAsync(object param)
        {
            // Ignores any parameter that is not a SubjectPaper, including null.
            if (param is not SubjectPaper paper) return;

            try
            {
                IsLoading = true;
                // Only a true result removes the paper locally, from both the master list and the
                // displayed list. No reload follows, and AllComponents is left as it is.
                var success = await _api.DeleteSubjectPaperAsync(paper.PaperId);
                if (success)
                {
                    SubjectPapers.Remove(paper);
                    FilteredSubjectPapers.Remove(paper);
                    StatusMessage = "Paper deleted successfully";
                }
                else
                {
                    StatusMessage = "Failed to delete paper";
                }
            }
            catch (Exception ex)
            {
                StatusMessage = $"Error deleting paper: {ex.Message}";
            }
            finally
            {
                IsLoading = false;
            }
        }

        // ========== Component CRUD ==========
        private void StartNewComponent()
        {
            // This guard repeats the command's CanExecute check, because the method reads
            // SelectedPaper.PaperId.
            if (SelectedPaper == null) return;
            EditComponentId = 0;
            EditComponentPaperId = SelectedPaper.PaperId;
            EditComponentCode = "";
            EditMaxScore = 100;
            EditComponentIsActive = true;
            IsEditingComponent = true;
            StatusMessage = "Creating new component...";
        }

        private void StartEditComponent(PaperComponent component)
        {
            EditComponentId = component.ComponentId;
            EditComponentPaperId = component.PaperId;
            EditComponentCode = component.ComponentCode;
            // A component with no MaxScore is edited as 100, so that CanSaveComponent can pass.
            EditMaxScore = component.MaxScore ?? 100;
            EditComponentIsActive = component.IsActive;
            IsEditingComponent = true;
            StatusMessage = $"Editing component: {component.ComponentCode}";
        }

        private bool CanSaveComponent()
        {
            // Needs a code that is not blank and a score greater than zero. For example, a code of
            // "ESSAY" with a score of 0 keeps saving disabled.
            return !string.IsNullOrWhiteSpace(EditComponentCode)
                && EditMaxScore > 0;
        }

        private async Task SaveComponentAsync()
        {
            try
            {
                IsLoading = true;
                var component = new PaperComponent
                {
                    ComponentId = EditComponentId,
                    PaperId = EditComponentPaperId,
                    ComponentCode = EditComponentCode.Trim().ToUpperInvariant(),
                    MaxScore = EditMaxScore,
                    IsActive = EditComponentIsActive
                };

                // As with papers, a ComponentId of zero means create and any other value means
                // update.
                if (EditComponentId == 0)
                {
                    // Create new
                    var created = await _api.CreateComponentAsync(component);
                    if (created != null)
                    {
                        AllComponents.Add(created);
                        StatusMessage = "Component created successfully";
                    }
                    else
                    {
                        StatusMessage = "Failed to create component";
                    }
                }
                else
                {
                    // Update existing
                    var updated = await _api.UpdateComponentAsync(EditComponentId, component);
                    if (updated != null)
                    {
                        // Same index-based replacement as for papers, so bound views see a replace
                        // rather than a remove followed by an add.
                        var index = AllComponents.ToList().FindIndex(c => c.ComponentId == EditComponentId);
                        if (index >= 0)
                        {
                            AllComponents[index] = updated;
                        }
                        StatusMessage = "Component updated successfully";
                    }
                    else
                    {
                        StatusMessage = "Failed to update component";
                    }
                }

                IsEditingComponent = false;
                var saveStatus = StatusMessage;
                await LoadDataAsync();
                // The reload replaced AllComponents, but SelectedPaperComponents still holds the
                // old copy. Rebuilding it makes the component list for the selected paper show the
                // saved change.
                LoadSelectedPaperComponents();
                if (saveStatus.StartsWith("Failed")) StatusMessage = saveStatus;
            }
            catch (Exception ex)
            {
                StatusMessage = $"Error saving component: {ex.Message}";
            }
            finally
            {
                IsLoading = false;
            }
        }

        private void CancelComponentEdit()
        {
            IsEditingComponent = false;
            StatusMessage = "Ready";
        }

        private async Task DeleteComponentAsync(object param)
        {
            // Any parameter that is not a PaperComponent is ignored.
            if (param is not PaperComponent component) return;

            try
            {
                IsLoading = true;
                var success = await _api.DeleteComponentAsync(component.ComponentId);
                if (success)
                {
                    // The instance is removed from both lists because SelectedPaperComponents is a
                    // separate copy that AllComponents changes do not reach.
                    AllComponents.Remove(component);
                    SelectedPaperComponents.Remove(component);
                    StatusMessage = "Component deleted successfully";
                }
                else
                {
                    StatusMessage = "Failed to delete component";
                }
            }
            catch (Exception ex)
            {
                StatusMessage = $"Error deleting component: {ex.Message}";
            }
            finally
            {
                IsLoading = false;
            }
        }

        // ========== Edit Methods for DataGrid ==========
        public void EditPaper(SubjectPaper paper)
        {
            // These public methods and their private counterparts are the only way into edit mode
            // for an existing record. No command calls them.
            StartEditPaper(paper);
        }

        public void EditComponent(PaperComponent component)
        {
            StartEditComponent(component);
        }

        // ========== INotifyPropertyChanged ==========
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter can call this
        /// method without arguments.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Simple RelayCommand implementation for MVVM pattern
    /// </summary>
    public class RelayCommand : ICommand
    {
        /// <summary>
        /// Every constructor reduces its delegates to the object-taking form stored in these two
        /// fields.
        /// </summary>
        private readonly Action<object?> _execute;
        private readonly Func<object?, bool>? _canExecute;

        /// <summary>
        /// Wraps parameterless delegates, which ignore the command parameter.
        /// </summary>
        public RelayCommand(Action execute, Func<bool>? canExecute = null)
        {
            _execute = _ => execute();
            _canExecute = canExecute != null ? _ => canExecute() : null;
        }

        public RelayCommand(Action<object?> execute, Func<object?, bool>? canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public RelayCommand(Func<object?, Task> execute, Func<object?, bool>? canExecute = null)
        {
            // The stored Action is an async lambda, so Execute returns when the first await inside
            // execute is reached and does not wait for the task to finish.
            _execute = async p => await execute(p);
            _canExecute = canExecute;
        }

        public event EventHandler? CanExecuteChanged
        {
            // Subscribers are forwarded to CommandManager.RequerySuggested, so WPF re-queries
            // CanExecute during its own requery passes, such as after input events.
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        /// A command without a predicate is always enabled.
        /// </summary>
        public bool CanExecute(object? parameter) => _canExecute?.Invoke(parameter) ?? true;

        public void Execute(object? parameter) => _execute(parameter);

        /// <summary>
        /// Invalidates the requery for every command that subscribes through CommandManager, not
        /// only this one.
        /// </summary>
        public void RaiseCanExecuteChanged() => CommandManager.InvalidateRequerySuggested();
    }
}
