/*
 * Refreshes the shared DTrackManager data through the manipulators preload hook by calling its
 * Update.
 */
using Sylano.VSN.Infra.Interfaces.Manipulators;
using Sylano.VSN.Cave.Service;

namespace Sylano.VSN.Cave.Manipulators
{
    class DTrackManipulatorsPreload : IManipulatorsPreload
    {
        public void Update()
        {
            DTrackManager.Update();
        }
    }
}
