/*
 * Refreshes the shared VRPNManager data through the manipulators preload hook by calling its
 * Update.
 */
using Sylano.VSN.Infra.Interfaces.Manipulators;
using Sylano.VSN.Cave.Service;

namespace Sylano.VSN.Cave.Manipulators
{
    class VRPNManipulatorsPreload : IManipulatorsPreload
    {
        public void Update()
        {
            VRPNManager.Update();
        }
    }
}
