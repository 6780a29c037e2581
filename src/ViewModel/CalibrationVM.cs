/*
 * Exposes one command whose execution only raises WarpingStarted; the warp calibration itself is
 * done by whoever subscribes to that event.
 */
using System;
using System.Windows.Input;

using Prism.Mvvm;
using Prism.Commands;

namespace Sylano.VSN.Cave.ViewModel
{
    internal class CalibrationVM : BindableBase
    {
        public ICommand WarpCommand { get; private set; }       // command launch 3d warp calibration

        public event EventHandler WarpingStarted;               // raised to start warping process

        public CalibrationVM()
        {
            WarpCommand = new DelegateCommand(() =>
            {
                WarpingStarted?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}
