/*
 * Code-behind for the DTrack device manipulator quick view; the constructor only loads the XAML
 * layout.
 */
using System.Windows.Controls;

namespace Sylano.VSN.Cave.View
{
    public partial class DTrackDeviceManipulatorQuickView : UserControl
    {
        public DTrackDeviceManipulatorQuickView()
        {
            InitializeComponent();
        }
    }
}
