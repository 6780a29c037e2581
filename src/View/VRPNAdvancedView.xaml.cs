/*
 * Code-behind for the VRPN advanced view, whose constructor loads its XAML layout.
 */
using System.Windows.Controls;

namespace Sylano.VSN.Cave.View
{
    public partial class VRPNAdvancedView : UserControl
    {
        public VRPNAdvancedView()
        {
            InitializeComponent();
        }
    }
}
