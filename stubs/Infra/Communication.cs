// Stand-in for the host's packet exchanger and packet types. In this single process a packet sent
// to a window is delivered at once to every registered receiver's public method taking that type.
using System;
using System.Collections.Generic;
using System.Linq;
using Sylano.VSN.Infra.Model;
using Sylano.VSN.Infra.Packeting.Render;

namespace Sylano.VSN.Infra.Packeting
{
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class)]
    public class PacketIdAttribute : Attribute
    {
        public PacketIdAttribute(string guid) { Id = new Guid(guid); }

        public Guid Id { get; }
    }

    public struct rawVector2
    {
        public float x, y;
    }

    public struct rawVector3
    {
        public float x, y, z;
    }
}

namespace Sylano.VSN.Infra.Packeting.Render
{
    /// <summary>The host's own packet: the corners, in pixels, that a window warps its picture to.</summary>
    [PacketId("{0E5A3C47-8F0D-4C2B-9B31-6A1D2E7F4C10}")]
    public struct PacketWindowWarping
    {
        public rawVector2 topLeft, topRight, bottomLeft, bottomRight;
    }
}

namespace Sylano.VSN.Infra.Interfaces.Communication
{
    public interface IPacketExchanger
    {
        void RegisterPacket<T>();
        void RegisterReceiver(object receiver);
        void SendPacketToWindow<T>(Window window, T packet);
    }

    public class PacketExchanger : IPacketExchanger
    {
        private readonly HashSet<Type> _packets = new HashSet<Type> { typeof(PacketWindowWarping) };
        private readonly List<object> _receivers = new List<object>();

        public void RegisterPacket<T>()
        {
            lock (_packets)
                _packets.Add(typeof(T));
        }

        public void RegisterReceiver(object receiver)
        {
            lock (_receivers)
                _receivers.Add(receiver);
        }

        public void SendPacketToWindow<T>(Window window, T packet)
        {
            lock (_packets)
                if (!_packets.Contains(typeof(T)))
                    throw new InvalidOperationException($"Packet {typeof(T).Name} is not registered");

            object[] receivers;
            lock (_receivers)
                receivers = _receivers.ToArray();
            foreach (var receiver in receivers)
                foreach (var method in receiver.GetType().GetMethods().Where(m => m.GetParameters().Select(p => p.ParameterType).SequenceEqual(new[] { typeof(T) })))
                    method.Invoke(receiver, new object[] { packet });
        }
    }
}
