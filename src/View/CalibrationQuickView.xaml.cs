/*
 * Code-behind for the calibration quick view; the constructor builds its layout from the XAML.
 */
using System.Windows.Controls;

namespace Sylano.VSN.Cave.View
{
    public partial class CalibrationQuickView : UserControl
    {
        public CalibrationQuickView()
        {
            InitializeComponent();
        }
    }
}
