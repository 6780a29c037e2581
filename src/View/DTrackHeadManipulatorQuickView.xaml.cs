/*
 * Code-behind for the DTrack head manipulator quick view, built only from its XAML layout.
 */
using System.Windows.Controls;

namespace Sylano.VSN.Cave.View
{
    public partial class DTrackHeadManipulatorQuickView : UserControl
    {
        public DTrackHeadManipulatorQuickView()
        {
            InitializeComponent();
        }
    }
}
