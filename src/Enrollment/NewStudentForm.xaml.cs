/*
 * Enrollment panel that gives each new instance its own NewStudentViewModel as its binding source.
 */
using System.Windows.Controls;
using ObvoTix.ViewModels;

namespace ObvoTix.Enrollment
{
    public partial class NewStudentForm : UserControl
    {
        public NewStudentForm()
        {
            InitializeComponent();
            // Set the DataContext to the ViewModel
            DataContext = new NewStudentViewModel();
        }
    }
}
