/*
 * Page whose code only loads its XAML layout.
 */
using System.Windows.Controls;

namespace RalleRa
{
    public partial class LauncherPage : Page
    {
        public LauncherPage()
        {
            InitializeComponent();
        }
    }
}
