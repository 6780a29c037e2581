/*
 * Code-behind for the VRPN head manipulator quick view, built only from its XAML layout.
 */
using System.Windows.Controls;

namespace Sylano.VSN.Cave.View
{
    public partial class VRPNHeadManipulatorQuickView : UserControl
    {
        public VRPNHeadManipulatorQuickView()
        {
            InitializeComponent();
        }
    }
}
