/*
 * Code-behind for a window that edits subject papers and their components through a PaperViewModel
 * set as its DataContext. The constructor builds the XAML controls, attaches the view model and
 * then fills four combo boxes with code strings taken from fixed in-memory lists. Four click
 * handlers can be used by both buttons and menu items. Each reads the paper or component from the
 * sender's DataContext and passes it to the view model, either to start editing or, after a Yes/No
 * confirmation, to its delete command.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ObvoTix.Models;
using ObvoTix.Models.Assessment;
using ObvoTix.ViewModels.Assessment;

namespace ObvoTix.Pages.Assessment
{
    public partial class PapersPage : Window
    {
        /// <summary>
        /// Fixed lookup lists built in LoadComponents. Only their Code values reach the combo
        /// boxes, so this code never shows Description.
        /// </summary>
        private List<Models.Component> _components;
        private List<Models.Component> _subjectCode;
        private List<Models.Component> _paperName;
        private List<Models.Component> _paperOrder;


        /// <summary>
        /// Casts on each access. If DataContext is replaced by something other than a
        /// PaperViewModel this throws InvalidCastException, and if DataContext is null it returns
        /// null.
        /// </summary>
        private PaperViewModel ViewModel => (PaperViewModel)DataContext;

        public PapersPage()
        {
            // Must run first, because LoadComponents writes to combo boxes that this call creates
            // from the XAML.
            InitializeComponent();
            DataContext = new PaperViewModel();
            LoadComponents();
        }

        /// <summary>
        /// Rebuilds all four lists on each call, replacing any earlier ones, and gives each combo
        /// box a fresh list of Code strings as its ItemsSource.
        /// </summary>
        private void LoadComponents()
        {
            _components = new List<Models.Component>
            {
                new Models.Component() { Code ="A1", Description = "Activity 1"},
                new Models.Component() { Code ="A2", Description = "Activity 2"},
                new Models.Component() { Code ="A3", Description = "Activity 3"},
                new Models.Component() { Code ="A4", Description = "Activity 4"},
                new Models.Component() { Code ="A5", Description = "Activity 5"},
                new Models.Component() { Code ="AVG", Description = "Average"},
                new Models.Component() { Code ="CWA", Description = "Course work (20%)"},
                new Models.Component() { Code ="EOT", Description = "Terminal Assessment (80%)"},
                new Models.Component() { Code ="TOTAL", Description = "Total Score (100%)"},
                new Models.Component() { Code ="ACHIEVEMENT LEVEL", Description = "Achievement Level"}
            };

            _subjectCode = new List<Models.Component>
            {
                new Models.Component() { Code ="ENG", Description = "ENGLISH"},
                new Models.Component() { Code ="MAT", Description = "MATHEMATICS"},
                new Models.Component() { Code ="PHY", Description = "PHYSICS"},
                new Models.Component() { Code ="CHE", Description = "CHEMISTRY"},
                new Models.Component() { Code ="BIO", Description = "BIOLOGY"},
                new Models.Component() { Code ="GEO", Description = "GEOGRAPHY"},
                new Models.Component() { Code ="HIS", Description = "HISTORY"},
                new Models.Component() { Code ="ENT", Description = "ENTREPRENEURSHIP"},
                new Models.Component() { Code ="PE", Description = "PHYSICAL EDUCATION"},
                new Models.Component() { Code ="KIS", Description = "KISWAHILI"},
                new Models.Component() { Code ="CRE", Description = "CRE"},
                new Models.Component() { Code ="IRE", Description = "IRE"},
                new Models.Component() { Code ="ICT", Description = "ICT"},
                new Models.Component() { Code ="LUG", Description = "LUGANDA"},
                new Models.Component() { Code ="LIT", Description = "LITERATURE"},
                new Models.Component() { Code ="ART", Description = "ART AND DESIGN"},
                new Models.Component() { Code ="AGR", Description = "AGRICULTURE"},
                new Models.Component() { Code ="ECO", Description = "ECONOMICS"},
                new Models.Component() { Code ="GP", Description = "GENERAL PAPER"},
                new Models.Component() { Code ="SMAT", Description = "SUBSIDIARY MATH"},
                new Models.Component() { Code ="SICT", Description = "SUBSIDIARY ICT"}
            };

            // Code and Description are identical here and in _paperOrder, so the combo box shows
            // the same text either way.
            _paperName = new List<Models.Component>
            {
                new Models.Component() { Code ="Paper 1", Description = "Paper 1"},
                new Models.Component() { Code ="Paper 2", Description = "Paper 2"},
                new Models.Component() { Code ="Paper 3", Description = "Paper 3"}
            };

            _paperOrder = new List<Models.Component>
            {
                new Models.Component() { Code ="1", Description = "1"},
                new Models.Component() { Code ="2", Description = "2"},
                new Models.Component() { Code ="3", Description = "3"},

            };


            // The detail combo boxes bind through Text rather than SelectedItem. The chosen Code
            // string therefore goes straight into the view model's Edit* field, and text that is
            // not in the list is accepted as well.
            cmbComponentCode.ItemsSource = _components.Select(c => c.Code).ToList();

            // The list shows only short codes such as "MAT"; the full subject name such as
            // "MATHEMATICS" stays in _subjectCode and is not displayed.
            cmbSubjectCode.ItemsSource = _subjectCode.Select(c => c.Code).ToList();
            cmbPaperName.ItemsSource = _paperName.Select(c => c.Code).ToList();

            // Order values reach the combo box as the strings "1" to "3", not as integers.
            cmbPaperOrder.ItemsSource = _paperOrder.Select(c => c.Code).ToList();

        }

        /// <summary>
        /// Accepts either a Button or a MenuItem and reads the SubjectPaper the control is bound to
        /// through its DataContext. Any other sender or data type makes the click do nothing.
        /// </summary>
        private void EditPaper_Click(object sender, RoutedEventArgs e)
        {
            object dataContext = null;
            if (sender is Button btn)
                dataContext = btn.DataContext;
            else if (sender is MenuItem mi)
                dataContext = mi.DataContext;
            var paper = dataContext as SubjectPaper;
            if (paper != null)
            {
                // The page keeps no state about the selected paper; it goes straight to
                // ViewModel.EditPaper.
                ViewModel.EditPaper(paper);
            }
        }

        private void DeletePaper_Click(object sender, RoutedEventArgs e)
        {
            object dataContext = null;
            if (sender is Button btn)
                dataContext = btn.DataContext;
            else if (sender is MenuItem mi)
                dataContext = mi.DataContext;
            var paper = dataContext as SubjectPaper;
            // The null check comes first, so && skips the dialog entirely when the sender carried
            // no paper. Only a Yes answer deletes; No does nothing.
            if (paper != null && MessageBox.Show($"Are you sure you want to delete paper '{paper.PaperName}'?",
                "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // The paper is passed as the command parameter, so the delete command works on
                // this exact object.
                ViewModel.DeletePaperCommand.Execute(paper);
            }
        }

        /// <summary>
        /// Uses the same sender handling as EditPaper_Click, but the bound object must be a
        /// PaperComponent.
        /// </summary>
        private void EditComponent_Click(object sender, RoutedEventArgs e)
        {
            object dataContext = null;
            if (sender is Button btn)
                dataContext = btn.DataContext;
            else if (sender is MenuItem mi)
                dataContext = mi.DataContext;
            var component = dataContext as PaperComponent;
            if (component != null)
            {
                ViewModel.EditComponent(component);
            }
        }

        private void DeleteComponent_Click(object sender, RoutedEventArgs e)
        {
            object dataContext = null;
            if (sender is Button btn)
                dataContext = btn.DataContext;
            else if (sender is MenuItem mi)
                dataContext = mi.DataContext;
            var component = dataContext as PaperComponent;
            // As with papers, confirmation is shown only for a real PaperComponent, and the prompt
            // names it by ComponentCode rather than by a paper name.
            if (component != null && MessageBox.Show($"Are you sure you want to delete component '{component.ComponentCode}'?",
                "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                ViewModel.DeleteComponentCommand.Execute(component);
            }
        }
    }
}
