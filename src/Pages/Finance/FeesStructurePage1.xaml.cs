/*
 * Window that only loads its XAML-defined content, with no data context or handlers.
 */
using System.Windows;

namespace ObvoTix.Pages.Finance
{
    public partial class FeeStructurePage1 : Window
    {
        public FeeStructurePage1()
        {
            InitializeComponent();
        }
    }
}
