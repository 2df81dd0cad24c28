/*
 * Photo editing panel whose code-behind only loads its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace ObvoTix.Enrollment
{
    public partial class PhotoEditor : UserControl
    {
        public PhotoEditor()
        {
            InitializeComponent();
        }
    }
}
