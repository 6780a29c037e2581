/*
 * Code-behind for the proximity warning advanced view; the constructor loads its XAML layout.
 */
using System.Windows.Controls;

namespace Sylano.VSN.Cave.View
{
    public partial class ProximityWarningAdvancedView : UserControl
    {
        public ProximityWarningAdvancedView()
        {
            InitializeComponent();
        }
    }
}
