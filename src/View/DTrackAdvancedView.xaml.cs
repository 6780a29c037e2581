/*
 * Code-behind for the DTrack advanced view, whose constructor loads its XAML layout.
 */
using System.Windows.Controls;

namespace Sylano.VSN.Cave.View
{
    public partial class DTrackAdvancedView : UserControl
    {
        public DTrackAdvancedView()
        {
            InitializeComponent();
        }
    }
}
