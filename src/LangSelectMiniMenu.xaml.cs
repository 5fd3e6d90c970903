/*
 * Declares a WPF user control that builds its visual tree from XAML markup.
 */
using System.Windows.Controls;

namespace RalleRa
{
    public partial class LangSelectMiniMenu : UserControl
    {
        public LangSelectMiniMenu()
        {
            InitializeComponent();
        }
    }
}
