/*
 * Code-behind for a financial report window that only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObvoTix.Pages.Finance
{
    /// <summary>
    /// Interaction logic for FinancialReportPage.xaml
    /// </summary>
    public partial class FinancialReportPage : Window
    {
        public FinancialReportPage()
        {
            InitializeComponent();
        }
    }
}
