/*
 * Defines a per-student photo item and a WPF window that shows a student photo album. Each window
 * builds its own StudentPhotosViewModel and makes it the DataContext, so the window's bindings
 * read from that view model. One constructor starts it empty and the other passes in a student
 * list along with year, term, class, stream and section.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ObvoTix.Models.Enrollment;
using ObvoTix.ViewModels;

namespace ObvoTix.Pages.Enrollment
{
    public class StudentPhotoItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// This checks the disk on every read, so it turns false once the file is deleted, and it
        /// is false for an empty path.
        /// </summary>
        public bool HasPhoto => !string.IsNullOrEmpty(PhotoPath) && System.IO.File.Exists(PhotoPath);

        public string DisplayName
        {
            get
            {
                // The order is last, first, other, and blank parts are dropped so no double spaces
                // appear: "Okello", "Ann", "" gives "Okello Ann".
                var nameParts = new[] { LastName, FirstName, OtherName }
                    .Where(p => !string.IsNullOrWhiteSpace(p))
                    .ToArray();
                return string.Join(" ", nameParts).Trim();
            }
        }

        public string FullFileName
        {
            get
            {
                // Format: LASTNAME+FIRSTNAME+OTHERNAME (all caps, spaces removed)
                var lastPart = string.IsNullOrWhiteSpace(LastName) ? "" : LastName.Trim().ToUpper().Replace(" ", "");
                var firstPart = string.IsNullOrWhiteSpace(FirstName) ? "" : FirstName.Trim().ToUpper().Replace(" ", "");
                // A missing other name becomes the literal NULL, while a missing last or first
                // name leaves an empty part: "van der Berg", "Ann", "" gives
                // "VANDERBERG+ANN+NULL".
                var otherPart = string.IsNullOrWhiteSpace(OtherName) ? "NULL" : OtherName.Trim().ToUpper().Replace(" ", "");

                return $"{lastPart}+{firstPart}+{otherPart}";
            }
        }
        
        /// <summary>
        /// CallerMemberName fills in the calling property's name when none is passed.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public string StudentNumber { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string OtherName { get; set; } = "";
        public string Class { get; set; } = "";
        public string Stream { get; set; } = "";
        public string Category { get; set; } = "";
        public string AcademicYear { get; set; } = "";
        public string Term { get; set; } = "";
        public string PhotoPath { get; set; } = "";

    }

    public partial class StudentPhotosPage : Window
    {
        private readonly StudentPhotosViewModel _viewModel;

        /// <summary>
        /// Opens the album on its own pickers; Load fetches the term's students from the API.
        /// </summary>
        public StudentPhotosPage()
        {
            InitializeComponent();
            _viewModel = new StudentPhotosViewModel();
            DataContext = _viewModel;
        }

        /// <summary>
        /// Both the students and the filter values are handed unchanged to the view model.
        /// </summary>
        public StudentPhotosPage(List<StudentBasicClientModel> students, string year, string term, string className, string stream, string section)
        {
            InitializeComponent();
            _viewModel = new StudentPhotosViewModel(students, year, term, className, stream, section);
            DataContext = _viewModel;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
