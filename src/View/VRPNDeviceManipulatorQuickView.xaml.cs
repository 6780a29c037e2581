/*
 * Code-behind for the VRPN device manipulator quick view; the constructor loads its XAML layout.
 */
using System.Windows.Controls;

namespace Sylano.VSN.Cave.View
{
    public partial class VRPNDeviceManipulatorQuickView : UserControl
    {
        public VRPNDeviceManipulatorQuickView()
        {
            InitializeComponent();
        }
    }
}
