using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using ObvoTix.Models;
using ObvoTix.Models.Enrollment;
using ObvoTix.ViewModels;
using static System.Net.Mime.MediaTypeNames;
using Path = System.IO.Path;

namespace ObvoTix.Enrollment
{
    public partial class EditStudentForm : UserControl
    {
        public EditStudentForm()
        {
            InitializeComponent();
        }

        public void LoadStudentData(StudentMasterClientModel student)
        {
            // Load student into the form
            var viewModel = new NewStudentViewModel(student);
            this.DataContext = viewModel;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            

        }

        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The method exits silently with no message unless the DataContext is a
                // StudentMasterClientModel. In that case nothing is saved and the window stays
                // open.
                if (this.DataContext is not StudentMasterClientModel viewModel) return;
                var masterViewModel = new StudentMasterViewModel();
                await masterViewModel.SaveStudentAsync(viewModel);
                MessageBox.Show("Student saved successfully",
                    "Save", MessageBoxButton.OK, MessageBoxImage.Information);

              

                // Close the hosting window
                var window = Window.GetWindow(this);
                window?.Close();
            }
            catch (Exception ex)
            {
                // This catch is needed because the handler is async void. Without it, an exception
                // from the save would escape the handler uncaught and could end the application.
                MessageBox.Show(ex.Message, "Save Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
