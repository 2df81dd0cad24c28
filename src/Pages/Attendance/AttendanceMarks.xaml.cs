/*
 * Code-behind for an attendance marks view that only loads its XAML layout.
 */
using System.Windows.Controls;
using ObvoTix.Models;

namespace ObvoTix.Pages.Attendance
{
    public partial class AttendanceMarks : UserControl
    {
        public AttendanceMarks()
        {
            InitializeComponent();
        }
    }
}
