/*
 * Attendance subjects view whose only logic is loading its markup.
 */
using System.Windows.Controls;

namespace ObvoTix.Pages.Attendance;

public partial class AttendanceSubjects : UserControl
{
    public AttendanceSubjects()
    {
        InitializeComponent();
    }
}
