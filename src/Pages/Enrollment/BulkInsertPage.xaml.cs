/*
 * Builds the bulk-insert window: it loads the XAML layout, then makes a new BulkInsertViewModel
 * the data context that the window's bindings read from.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using ClosedXML.Excel;
using ObvoTix.ViewModels;

namespace ObvoTix.Pages.Enrollment
{
    public partial class BulkInsertPage : Window
    {
        public BulkInsertPage()
        {
            InitializeComponent();
            DataContext = new BulkInsertViewModel();
        }
    }
}
