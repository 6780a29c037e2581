/*
 * Drives the DTrack manager the way a tracker would. Each test sends ASCII frames over loopback
 * UDP to a port the constructor finds free, then pumps DTrackManager.Update until a frame is read.
 * It then checks what the manager, and the DTrack head and device manipulators taken from the host
 * container, report. The manager is static and is cleared and re-initialised on a new port for
 * every test, so the class sits in the Host collection, whose tests run one at a time. Items are
 * added as the device list adds them, and a change on an item fires the manager's items-changed
 * event.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Sylano.DTrack;
using Sylano.Math3D;
using Sylano.VSN.Cave.Model;
using Sylano.VSN.Cave.Service;
using Sylano.VSN.Cave.ViewModel;
using Sylano.VSN.Infra.Interfaces;
using Sylano.VSN.Infra.Interfaces.Manipulators;
using Xunit;

namespace Sylano.VSN.Cave.Tests
{
    [Collection("Host")]
    public class DTrackTests : IDisposable
    {
        /// <summary>
        /// An identity rotation, appended after a 6d body's position block so the body's axes stay
        /// those of the world.
        /// </summary>
        private const string Level = "[1 0 0 0 1 0 0 0 1]";
        private readonly Host _host = new Host();
        private readonly UdpClient _tracker = new UdpClient();
        private readonly int _port;

        public DTrackTests()
        {
            // Binding port 0 on loopback lets the system pick a free port; the probe is then
            // closed so the manager can bind that port itself.
            var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            _port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            probe.Close();
            // Clear comes before Init so the static manager does not keep items added by an
            // earlier test.
            DTrackManager.Clear();
            DTrackManager.Init(_port);
        }

        public void Dispose() => _tracker.Close();

        /// <summary>As the device list adds an item: to the manager, and a change tells it.</summary>
        private static PilotDTrackItemVM AddItem(DTrackItemConfig model)
        {
            DTrackManager.AddItem(model);
            var item = new PilotDTrackItemVM(model);
            // Without this handler, edits on the item such as its type or horizon would not reach
            // the manager.
            item.Changed += (sender, e) => DTrackManager.FireItemsChanged();
            return item;
        }

        /// <summary>Sends one frame, which loopback hands over at once, and runs frames until the manager has read one.</summary>
        private void Send(string frame)
        {
            // Each datagram opens with a frame-counter line; the frame text may hold several
            // CRLF-separated lines of its own.
            var bytes = Encoding.ASCII.GetBytes("fr 7\r\n" + frame + "\r\n");
            _tracker.Send(bytes, bytes.Length, new IPEndPoint(IPAddress.Loopback, _port));
            // The tests expect NoData only before the first frame and after more than a second
            // without data. Once a frame has been read, the wait therefore ends after one Update,
            // and later sends rely on loopback having delivered the datagram by then. The 2000 ms
            // limit fails the test if nothing arrives.
            Assert.True(SpinWait.SpinUntil(() =>
            {
                DTrackManager.Update();
                return DTrackManager.LastErrorMessage != DTrackError.NoData;
            }, 2000), "the frame did not arrive");
        }

        private static Vector3 O(string name) => DTrackManager.GetStatus(name).Basis.O;

        [Fact]
        public void TheHeadFollowsItsBody()
        {
            AddItem(new DTrackItemConfig { Name = "glasses", Type = Types.Body, Index = 1 });
            var preload = _host.Container.Resolve<IManipulatorsPreload>("DTrack");
            var head = _host.Container.Resolve<IHeadManipulator>("DTrack");
            var section = new SettingsSection();
            section.SetValue("objectName", "glasses");
            head.LoadSettings(section);

            // Body 1 at (0.1, 1.7, -0.2) m, turned a quarter about Y: its X axis points to -Z.
            Send("6dcal 2\r\n6d 1 [1 1.000][100 1700 -200 0 90 0][0 0 -1 0 1 0 1 0 0]");
            // The preload manipulator is updated first, then the head reads body 1's pose;
            // positions arrive in millimetres and come out in metres, so 100 mm gives 0.1 m.
            preload.Update();
            var basis = head.UpdateHeadInShuttleBasis(Basis3.World);
            Host.AssertNear(new Vector3(0.1f, 1.7f, -0.2f), basis.O);
            Host.AssertNear(new Vector3(0, 0, -1), basis.U);
            Host.AssertNear(Vector3.YAxis, basis.V);

            // The object name chosen by LoadSettings comes back out of SaveSettings.
            var saved = new SettingsSection();
            head.SaveSettings(saved);
            Assert.Equal("glasses", saved.GetValue("objectName", ""));
        }

        [Fact]
        public void TheDeviceGivesAFlysticksPoseButtonsAndStick()
        {
            AddItem(new DTrackItemConfig { Name = "stick", Type = Types.Flystick, Index = 0 });
            var device = _host.Container.Resolve<IDeviceManipulator>("DTrack");
            var section = new SettingsSection();
            section.SetValue("rightName", "stick");
            section.SetValue("trackers", "stick");
            device.LoadSettings(section);

            // A flystick line with id 0, quality 1, six buttons and two analog values, then its
            // position in millimetres, the level rotation, and button word 5 with the two values.
            // The word 5 is 1 + 4, meaning buttons 0 and 2, which the expected actions read as 1,
            // 0, 1, 0, 0, 0.
            Send("6df2 1 1 [0 1.000 6 2][300 1200 -500]" + Level + "[5 0.5 -0.25]");
            // No leftName was loaded, so the left hand is not visible.
            Assert.False(device.UpdateDevicePosition(DeviceSide.Left).Visible);
            var right = device.UpdateDevicePosition(DeviceSide.Right);
            Assert.True(right.Visible);
            Host.AssertNear(new Vector3(0.3f, 1.2f, -0.5f), right.Basis.O);

            var actions = device.UpdateDeviceActions(DeviceSide.Right);
            // Eight actions: the six buttons with indices 0 to 5, then the two analog values, both
            // with index 0, the last being AnalogY.
            Assert.Equal(new[] { 1f, 0, 1, 0, 0, 0, 0.5f, -0.25f }, actions.Select(a => a.Value).ToArray());
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 0, 0 }, actions.Select(a => a.Index).ToArray());
            Assert.Equal(DeviceManipulatorAction.AnalogY, actions.Last().Action);
            // The trackers setting lists the objects reported, each labelled by its item name.
            Assert.Equal("stick", device.UpdateObjectsPositions().Single().Label);
        }

        [Fact]
        public void AnAbsentBodyIsHiddenAndAMissingSlotKeepsItsStatus()
        {
            AddItem(new DTrackItemConfig { Name = "hat", Type = Types.Body, Index = 1 });
            AddItem(new DTrackItemConfig { Name = "far", Type = Types.Body, Index = 3 });
            // 6dcal 2 declares two calibrated bodies; only body 1 is in the frame, so hat is
            // visible and far, index 3, is not.
            Send("6dcal 2\r\n6d 1 [1 1.000][0 2000 0 0 0 0]" + Level);
            Assert.True(DTrackManager.GetStatus("hat").Visible);
            Assert.False(DTrackManager.GetStatus("far").Visible);

            // Body 1 is missing from this frame while still within the calibrated count, so hat is
            // hidden; the bodies count follows 6dcal.
            Send("6dcal 2\r\n6d 1 [0 1.000][500 0 0 0 0 0]" + Level);
            Assert.False(DTrackManager.GetStatus("hat").Visible);
            Assert.Equal(2, DTrackManager.GetBodiesCount());

            // With four calibrated bodies, body 3 can be reported, here at 1000 mm along Z.
            Send("6dcal 4\r\n6d 1 [3 1.000][0 0 1000 0 0 0]" + Level);
            Assert.True(DTrackManager.GetStatus("far").Visible);
            // Back at two calibrated bodies, index 3 lies outside the frame's range, and far keeps
            // its last status and origin, (0, 0, 1).
            Send("6dcal 2\r\n6d 1 [1 1.000][0 2000 0 0 0 0]" + Level);
            Assert.True(DTrackManager.GetStatus("far").Visible);
            Host.AssertNear(new Vector3(0, 0, 1), O("far"));
        }

        [Fact]
        public void AnUnreadableFrameSetsTheErrorAndKeepsTheLastFrame()
        {
            AddItem(new DTrackItemConfig { Name = "hat", Type = Types.Body, Index = 0 });
            var device = _host.Container.Resolve<IDeviceManipulator>("DTrack");
            int changes = 0;
            // Counts changes of the error; the first good frame moves it from NoData to None,
            // which is one change.
            DTrackManager.LastErrorChanged += (sender, e) => changes++;
            Send("6dcal 1\r\n6d 1 [0 1.000][0 2000 0 0 0 0]" + Level);
            // The left hand reads DTrack again in the same host frame and finds no new datagram.
            device.UpdateDevicePosition(DeviceSide.Left);
            // Reading again with nothing new neither changes the error nor fires the event.
            Assert.Equal(DTrackError.None, DTrackManager.LastErrorMessage);
            Assert.Equal(1, changes);

            // A non-numeric coordinate makes the frame unreadable: the error changes once more,
            // and hat keeps the origin of the last good frame, (0, 2, 0).
            Send("6dcal 1\r\n6d 1 [0 1.000][0 x 0 0 0 0]" + Level);
            // A further Update with no new datagram leaves UnreadableFrame in place.
            DTrackManager.Update();
            Assert.Equal(DTrackError.UnreadableFrame, DTrackManager.LastErrorMessage);
            Assert.Equal(2, changes);
            Host.AssertNear(new Vector3(0, 2, 0), O("hat"));

            // After more than a second without a datagram, Update turns the error to NoData.
            Thread.Sleep(1100);
            DTrackManager.Update();
            Assert.Equal(DTrackError.NoData, DTrackManager.LastErrorMessage);
        }

        [Fact]
        public void AnItemLevelsItsHorizonAndCountsItsIndices()
        {
            var item = AddItem(new DTrackItemConfig { Name = "tilted", Type = Types.Body, Index = 0 });
            const string turned = "6dcal 3\r\n6d 1 [0 1.000][0 0 0 0 90 0][0 0 -1 0 1 0 1 0 0]";
            // The horizon is set before any frame arrives, and the next frame is the one levelled:
            // its X axis, turned to -Z, comes out as X.
            item.SetHorizonCommand.Execute(null);
            Send(turned);
            Host.AssertNear(Vector3.XAxis, DTrackManager.GetStatus("tilted").Basis.U);

            // Once the horizon is cleared, the same frame gives the raw axis again.
            item.ClearHorizonCommand.Execute(null);
            Send(turned);
            Host.AssertNear(new Vector3(0, 0, -1), DTrackManager.GetStatus("tilted").Basis.U);

            // The item's indices follow the calibrated count of 3 and are polled for up to 2 s
            // rather than checked at once; once the item is made a flystick, it lists no indices
            // and CBEnab goes off.
            Assert.True(SpinWait.SpinUntil(() => item.Indices.Count() == 3, 2000));
            Assert.True(item.CBEnab);
            item.Type = Types.Flystick;
            Assert.True(SpinWait.SpinUntil(() => !item.CBEnab, 2000));
            Assert.Empty(item.Indices);
        }
    }
}
