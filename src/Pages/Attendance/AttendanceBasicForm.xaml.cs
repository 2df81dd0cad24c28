/*
 * Shows one student's attendance record in a form and writes edits back into that record.
 * LoadStudentData must run first: it keeps the model in a field and fills the controls. Save
 * copies status and remarks into the same model and flags it IsDirty, and Reset refills the
 * controls from it.
 */
using System.Windows.Controls;
using ObvoTix.Models;
using ObvoTix.Models.Attendance;
using System.Windows;
using System;

namespace ObvoTix.Pages.Attendance
{
    public partial class AttendanceBasicForm : UserControl
    {
        /// <summary>
        /// Null until LoadStudentData runs; Save checks this before touching it.
        /// </summary>
        private AttendanceBasicModel? _currentStudent;

        public AttendanceBasicForm()
        {
            InitializeComponent();
            // Shows day name, two-digit day, full month name and four-digit year in the current
            // culture.
            txtCurrentDate.Text = DateTime.Today.ToString("dddd, dd MMMM yyyy");
        }

        public void LoadStudentData(AttendanceBasicModel student)
        {
            _currentStudent = student;
            txtStudentNumber.Text = student.StudentNumber;
            txtStudentName.Text = $"{student.LastName}, {student.FirstName}";
            txtClass.Text = $"{student.ClassName} {student.Stream}";
            dpAttendanceDate.SelectedDate = student.AttendanceDate;
            // Save casts this selected value back to AttendanceStatus.
            cmbStatus.SelectedValue = student.Status;
            txtRemarks.Text = student.Remarks;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (_currentStudent == null)
            {
                MessageBox.Show("No student selected", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            _currentStudent.Status = (AttendanceStatus)cmbStatus.SelectedValue;
            _currentStudent.Remarks = txtRemarks.Text;
            _currentStudent.IsDirty = true;

            MessageBox.Show("Attendance saved successfully", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            if (_currentStudent != null)
            {
                // Save writes into this same model, so Reset brings back the last saved status and
                // remarks and drops unsaved edits.
                LoadStudentData(_currentStudent);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The null-conditional skips closing when the control has no hosting window.
            Window.GetWindow(this)?.Close();
        }

        private void txtSearchStudent_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void btnSearchStudent_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Search functionality to be implemented", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
