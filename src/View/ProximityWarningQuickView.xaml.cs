/*
 * Code-behind for the proximity warning quick view; construction only loads the XAML layout.
 */
using System.Windows.Controls;

namespace Sylano.VSN.Cave.View
{
    public partial class ProximityWarningQuickView : UserControl
    {
        public ProximityWarningQuickView()
        {
            InitializeComponent();
        }
    }
}
