/*
 * Backs the DTrack head quick view by listing the bodies known to DTrackManager behind a
 * placeholder entry. It stores the chosen body name, which SettingsPropertiesHelper persists under
 * the "objectName" key with an empty default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sylano.VSN.Cave.Service;
using Sylano.VSN.Infra.Service;
using Prism.Mvvm;

namespace Sylano.VSN.Cave.Manipulators
{
    class DTrackHeadManipulatorVM : BindableBase
    {
        /// <summary>
        /// Placeholder listed first so the user can choose no body; selecting it stores an empty
        /// name, so the placeholder text itself is never kept.
        /// </summary>
        private const string EMPTY = "----------";

        public IEnumerable<string> AvailableDTrackBodies => (new string[] { EMPTY }).Concat(DTrackManager.AvailableBodies);

        private string _dtrackBodyName;
        [SettingsStringProperty("objectName", "")]
        public string DTrackBodyName
        {
            get { return _dtrackBodyName; }
            set
            {
                if (value == EMPTY)
                {
                    SetProperty(ref _dtrackBodyName, String.Empty);
                }
                else
                {
                    SetProperty(ref _dtrackBodyName, value);
                }
            }
        }

        public DTrackHeadManipulatorVM()
        {
            // Raises a change for AvailableDTrackBodies whenever DTrackManager restarts, so the
            // bound list re-reads the body names.
            DTrackManager.Restarted += (sender, e) => RaisePropertyChanged("AvailableDTrackBodies");
        }
        
    }
}
