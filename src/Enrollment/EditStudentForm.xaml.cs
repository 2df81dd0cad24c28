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
        /// <summary>
        /// The grid row being edited; Save copies the form's values back onto it and upserts it.
        /// </summary>
        private StudentMasterClientModel? _student;

        public EditStudentForm()
        {
            InitializeComponent();
        }

        public void LoadStudentData(StudentMasterClientModel student)
        {
            // Load student into the form
            _student = student;
            this.DataContext = new NewStudentViewModel(student);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Cancel: close the hosting window without saving.
            Window.GetWindow(this)?.Close();
        }

        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only a row loaded through LoadStudentData can be saved here; the form's values
                // are copied onto that row, which is then upserted.
                if (this.DataContext is not NewStudentViewModel form || _student is not StudentMasterClientModel student) return;
                student.FirstName = form.FirstName;
                student.LastName = form.LastName;
                student.OtherName = form.OtherName;
                student.Gender = form.SelectedGender;
                student.DefaultClass = form.SelectedClass;
                student.DefaultStream = form.SelectedStream;
                student.DefaultSection = form.Section;
                student.DefaultHouse = form.DefaultHouse;
                student.PaymentCode = form.PaymentCode;
                student.LIN = form.LIN;
                student.Username = form.Username;
                var masterViewModel = new StudentMasterViewModel();
                await masterViewModel.SaveStudentAsync(student);
                MessageBox.Show("Student saved successfully",
                    "Save", MessageBoxButton.OK, MessageBoxImage.Information);

              

                // Close the hosting window
                Window.GetWindow(this)?.Close();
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
