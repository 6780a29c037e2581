/*
 * Drives the viewer's head pose from the DTrack body chosen in the quick config view; the body
 * name is loaded and saved through the view-model. Each frame, UpdateHeadInShuttleBasis reads that
 * body's status from the shared DTrackManager and returns its basis. When no status exists it
 * hands back the current head pose, so losing the body freezes the head in place instead of
 * resetting it.
 */
using System.Drawing;
using Sylano.Math3D;
using Sylano.VSN.Cave.Model;
using Sylano.VSN.Cave.Service;
using Sylano.VSN.Cave.View;
using Sylano.VSN.Cave.ViewModel;
using Sylano.VSN.Infra.Interfaces;
using Sylano.VSN.Infra.Interfaces.Extension;
using Sylano.VSN.Infra.Interfaces.Manipulators;
using Sylano.VSN.Infra.Localization;
using Sylano.VSN.Infra.Service;
using Prism.Mvvm;

namespace Sylano.VSN.Cave.Manipulators
{
    class DTrackHeadManipulator : IHeadManipulator
    {
        private DTrackHeadManipulatorVM _viewModel = new DTrackHeadManipulatorVM();

        public DTrackHeadManipulator()
        {
            _viewModel = new DTrackHeadManipulatorVM();
        }

        public string Name => "DTrack Head Manipulator";

        public string DisplayName => TranslateEngine.GetString("VSNCave", "STR_DTrackHeadManipulator");

        public Bitmap DisplayIcon => VSN.Infra.Icons.Head;

        public PluginCategory Category => PluginCategory.Manipulator;

        public object QuickConfigView => new DTrackHeadManipulatorQuickView { DataContext = _viewModel };

        public object AdvancedConfigView => null;

        public void ViewClosed()
        {
        }

        public void LoadSettings(ISettingsSection section)
        {
            SettingsPropertiesHelper.SettingsToObject(section, _viewModel);
        }

        public void SaveSettings(ISettingsSection section)
        {
            SettingsPropertiesHelper.ObjectToSettings(_viewModel, section);
        }

        public void Init()
        {
        }

        public void Shutdown()
        {
        }

        /// <summary>
        /// Issues no DTrackManager.Update itself; the result reflects whatever data the manager
        /// last fetched.
        /// </summary>
        public Basis3 UpdateHeadInShuttleBasis(Basis3 currentHead)
        {
            TrackedItemStatus status = DTrackManager.GetStatus(_viewModel.DTrackBodyName);
            if (status != null)
            {
                return status.Basis;
            }

            return currentHead;
        }
    }
}
