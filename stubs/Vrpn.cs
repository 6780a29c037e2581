// Stand-in for the VRPN client library. VRPN servers are devices and are not rebuilt: a test or the
// example reports to VrpnDevices by device name ("tracker@localhost"), and each remote's Update()
// raises the events for its own device's reports since its last Update.
using System;
using System.Collections.Generic;

namespace Vrpn
{
    public struct Position3
    {
        public double X, Y, Z;
    }

    public struct Rotation4
    {
        public double X, Y, Z, W;
    }

    public class TrackerChangeEventArgs : EventArgs
    {
        public int Sensor { get; set; }
        public Position3 Position { get; set; }
        public Rotation4 Orientation { get; set; }
    }

    public class AnalogChangeEventArgs : EventArgs
    {
        public double[] Channels { get; set; }
    }

    public class ButtonChangeEventArgs : EventArgs
    {
        public int Button { get; set; }
        public bool IsPressed { get; set; }
    }

    /// <summary>What the devices report, kept per device name in the order reported.</summary>
    public static class VrpnDevices
    {
        private static readonly Dictionary<string, List<EventArgs>> _reports = new Dictionary<string, List<EventArgs>>();

        public static void ReportTracker(string device, int sensor, double x, double y, double z, double qx, double qy, double qz, double qw)
        {
            Report(device, new TrackerChangeEventArgs
            {
                Sensor = sensor,
                Position = new Position3 { X = x, Y = y, Z = z },
                Orientation = new Rotation4 { X = qx, Y = qy, Z = qz, W = qw }
            });
        }

        public static void ReportAnalog(string device, params double[] channels) => Report(device, new AnalogChangeEventArgs { Channels = channels });

        public static void ReportButton(string device, int button, bool pressed) => Report(device, new ButtonChangeEventArgs { Button = button, IsPressed = pressed });

        private static void Report(string device, EventArgs report)
        {
            lock (_reports)
                Reports(device).Add(report);
        }

        /// <summary>The device's reports from index on; index moves past them.</summary>
        internal static List<EventArgs> Since(string device, ref int index)
        {
            lock (_reports)
            {
                var all = Reports(device);
                var result = all.GetRange(index, all.Count - index);
                index = all.Count;
                return result;
            }
        }

        private static List<EventArgs> Reports(string device)
        {
            if (!_reports.TryGetValue(device, out var list))
                _reports[device] = list = new List<EventArgs>();
            return list;
        }
    }

    /// <summary>A remote of one device, raising the reports of type T.</summary>
    public abstract class Remote<T> : IDisposable where T : EventArgs
    {
        private readonly string _device;
        private int _seen;

        protected Remote(string name)
        {
            _device = name;
            // No connection is opened, unlike the VRPN client: construction only marks the reports
            // already made under this name as seen, so Update raises only later ones.
            VrpnDevices.Since(name, ref _seen);
        }

        protected EventHandler<T> Changed;

        public bool MuteWarnings { get; set; }

        public void Update()
        {
            foreach (var report in VrpnDevices.Since(_device, ref _seen))
                if (report is T args)
                    Changed?.Invoke(this, args);
        }

        /// <summary>
        /// This stub does nothing here, while the VRPN .NET remotes release their native
        /// connection.
        /// </summary>
        public void Dispose() { }
    }

    public class TrackerRemote : Remote<TrackerChangeEventArgs>
    {
        public TrackerRemote(string name) : base(name) { }

        public event EventHandler<TrackerChangeEventArgs> PositionChanged { add => Changed += value; remove => Changed -= value; }
    }

    public class AnalogRemote : Remote<AnalogChangeEventArgs>
    {
        public AnalogRemote(string name) : base(name) { }

        public event EventHandler<AnalogChangeEventArgs> AnalogChanged { add => Changed += value; remove => Changed -= value; }
    }

    public class ButtonRemote : Remote<ButtonChangeEventArgs>
    {
        public ButtonRemote(string name) : base(name) { }

        public event EventHandler<ButtonChangeEventArgs> ButtonChanged { add => Changed += value; remove => Changed -= value; }
    }
}
