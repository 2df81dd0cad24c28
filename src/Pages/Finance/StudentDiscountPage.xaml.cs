using System.Windows;
using ObvoTix.ViewModels.Finance;

namespace ObvoTix.Pages.Finance
{
    /// <summary>
    /// Discount ledger of a class: pick a student, type the discount and reason, save.
    /// </summary>
    public partial class StudentDiscountPage : Window
    {
        public StudentDiscountPage()
        {
            InitializeComponent();
            DataContext = new StudentDiscountViewModel();
        }
    }
}
