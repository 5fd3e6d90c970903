/*
 * Declares a WPF user control; InitializeComponent loads the XAML-defined content at construction.
 */
using System.Windows.Controls;

namespace RalleRa
{
    public partial class MessageControl : UserControl
    {
        public MessageControl()
        {
            InitializeComponent();
        }
    }
}
