/*
 * Declares a WPF user control whose constructor loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace RalleRa
{
    public partial class LangSelectMenu : UserControl
    {
        public LangSelectMenu()
        {
            InitializeComponent();
        }
    }
}
