/*
 * Chooses the VRPN object for the head, persisted under the "objectName" setting. The choice list
 * is the placeholder followed by VRPNManager's available items and is re-notified after each
 * manager restart. Choosing the placeholder stores an empty string.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Prism.Mvvm;
using Prism.Commands;
using Sylano.VSN.Infra.Service;
using Sylano.VSN.Cave.Service;

namespace Sylano.VSN.Cave.ViewModel
{
    internal class VRPNHeadManipulatorVM : BindableBase
    {
        const string EMPTY = "----------";

        public IEnumerable<string> AvailableVRPNObjects
        {
            get { return new[] {EMPTY}.Concat(VRPNManager.AvailableItems); }
        }
        
        private string _vrpnObjectName;
        [SettingsStringProperty("objectName", "")]
        public string VRPNObjectName
        {
            get
            {
                return _vrpnObjectName;
            }
            set
            {
                // The placeholder is turned into an empty string, so the saved name is empty when
                // no device is chosen.
                if (value == EMPTY)
                    this.SetProperty(ref _vrpnObjectName, String.Empty, "VRPNObjectName");
                else
                    this.SetProperty(ref _vrpnObjectName, value, "VRPNObjectName");
            }
        }

        public VRPNHeadManipulatorVM()
        {
            VRPNManager.Restarted +=  (sender,  e) => RaisePropertyChanged("AvailableVRPNObjects");
        }
    }
}
