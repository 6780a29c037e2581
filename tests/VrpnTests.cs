/*
 * Checks VRPN tracking by injecting tracker, button and analog reports under device names with
 * VrpnDevices. The reports are then read back through VRPNManager.Update and through the VRPN head
 * and device manipulators from the host container. Items are added as the device list adds them,
 * and a change on an item restarts the static manager, which each test clears first. The position
 * remap for each tracker orientation and the pose averager in CommonItemOperations are also called
 * directly. The checks cover sensor selection, actions, the stick's dead zone and curve, and
 * horizon levelling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sylano.Math3D;
using Sylano.VSN.Cave.Model;
using Sylano.VSN.Cave.Service;
using Sylano.VSN.Cave.ViewModel;
using Sylano.VSN.Infra.Interfaces;
using Sylano.VSN.Infra.Interfaces.Manipulators;
using Vrpn;
using Xunit;

namespace Sylano.VSN.Cave.Tests
{
    [Collection("Host")]
    public class VrpnTests
    {
        /// <summary>
        /// The sine and cosine of 45 degrees; the quaternion (0, 0, S, S) is a quarter turn about
        /// Z.
        /// </summary>
        private const float S = 0.70710678f;
        private readonly Host _host = new Host();

        public VrpnTests()
        {
            // The manager is static, so clearing it drops items left by earlier tests.
            VRPNManager.Clear();
        }

        /// <summary>As the device list adds an item: to the manager, and a change restarts it.</summary>
        private static PilotVRPNItemVM AddItem(VRPNItemConfig model)
        {
            VRPNManager.AddItem(model);
            var item = new PilotVRPNItemVM(model);
            // A change on the item restarts the manager, which is how a new server name takes
            // effect.
            item.Changed += (sender, e) => VRPNManager.Restart();
            return item;
        }

        /// <summary>
        /// Reports a pose with qx and qy fixed at zero, so only turns about the tracker's Z can be
        /// given; the defaults give no turn at all.
        /// </summary>
        private static void Report(string device, float x, float y, float z, int sensor = 0, float qz = 0, float qw = 1)
        {
            VrpnDevices.ReportTracker(device, sensor, x, y, z, 0, 0, qz, qw);
        }

        [Fact]
        public void TheHeadFollowsItsTrackerAndStaysWhenTheObjectIsUnknown()
        {
            AddItem(new VRPNItemConfig { Name = "glasses", TrackerServer = "glasses@localhost" });
            var preload = _host.Container.Resolve<IManipulatorsPreload>("VRPN");
            var head = _host.Container.Resolve<IHeadManipulator>("VRPN");
            var section = new SettingsSection();
            section.SetValue("objectName", "glasses");
            head.LoadSettings(section);

            Report("glasses@localhost", 0.1f, 1.7f, -0.2f);
            preload.Update();
            var current = Basis3.World;
            // The tracker's position comes through as the head's origin.
            Host.AssertNear(new Vector3(0.1f, 1.7f, -0.2f), head.UpdateHeadInShuttleBasis(current).O);

            // For an unknown object name, the head hands back the very basis it was given.
            section.SetValue("objectName", "nobody");
            head.LoadSettings(section);
            Assert.Same(current, head.UpdateHeadInShuttleBasis(current));
        }

        [Fact]
        public void TheDeviceGivesBothHandsTheirActionsAndTheListedObjects()
        {
            // One server serves the wand's tracker, analogs and buttons, and left reads sensor 1
            // of the same tracker.
            AddItem(new VRPNItemConfig { Name = "wand", TrackerServer = "wand@localhost", AnalogServer = "wand@localhost", ButtonServer = "wand@localhost" });
            AddItem(new VRPNItemConfig { Name = "left", TrackerServer = "wand@localhost", TrackerSensor = 1 });
            var device = _host.Container.Resolve<IDeviceManipulator>("VRPN");
            var section = new SettingsSection();
            section.SetValue("rightName", "wand");
            section.SetValue("leftName", "left");
            // The trackers list is separated by '::' and also names ghost, which matches no item.
            section.SetValue("trackers", "left::ghost");
            device.LoadSettings(section);

            Report("wand@localhost", 0.3f, 1.2f, -0.5f);
            Report("wand@localhost", -0.3f, 1.1f, -0.4f, sensor: 1);
            VrpnDevices.ReportButton("wand@localhost", 2, true);
            VrpnDevices.ReportAnalog("wand@localhost", 0.6, 0.8);

            // Left and right each take their own sensor from the shared server.
            Host.AssertNear(new Vector3(-0.3f, 1.1f, -0.4f), device.UpdateDevicePosition(DeviceSide.Left).Basis.O);
            var right = device.UpdateDevicePosition(DeviceSide.Right);
            Assert.True(right.Visible);
            Host.AssertNear(new Vector3(0.3f, 1.2f, -0.5f), right.Basis.O);

            var actions = device.UpdateDeviceActions(DeviceSide.Right);
            // Right-hand actions come as the pressed button, with index 2 and value 1, then the
            // two analog values. The pair 0.6, 0.8 has length 1 and passes the dead zone
            // unchanged.
            Assert.Equal(new[] { DeviceManipulatorAction.Button, DeviceManipulatorAction.AnalogX, DeviceManipulatorAction.AnalogY }, actions.Select(a => a.Action).ToArray());
            Assert.Equal(new[] { 2, 0, 0 }, actions.Select(a => a.Index).ToArray());
            Assert.Equal(new[] { 1f, 0.6f, 0.8f }, actions.Select(a => a.Value).ToArray());

            // Only left becomes an object; ghost yields none, yet the saved list keeps it as
            // loaded.
            var objects = device.UpdateObjectsPositions();
            Assert.Equal("left", objects.Single().Id);
            Host.AssertNear(new Vector3(-0.3f, 1.1f, -0.4f), objects.Single().Basis.O);

            var saved = new SettingsSection();
            device.SaveSettings(saved);
            Assert.Equal("left::ghost", saved.GetValue("trackers", ""));
        }

        [Fact]
        public void AnItemTakesOnlyItsSensorAndAChangeRestartsItsRemotes()
        {
            var item = AddItem(new VRPNItemConfig { Name = "hand", TrackerServer = "old@localhost", TrackerSensor = 2 });
            // Only the item's sensor 2 is taken, so sensors 0 and 3 are ignored.
            Report("old@localhost", 1, 1, 1, sensor: 0);
            Report("old@localhost", 2, 2, 2, sensor: 2);
            Report("old@localhost", 3, 3, 3, sensor: 3);
            VRPNManager.Update();
            Host.AssertNear(new Vector3(2, 2, 2), VRPNManager.GetStatus("hand").Basis.O);

            // Setting the server fires Changed, which restarts the manager on new@localhost;
            // reports to the old server no longer count.
            item.TrackerServer = "new@localhost";
            Report("old@localhost", 4, 4, 4, sensor: 2);
            Report("new@localhost", 5, 5, 5, sensor: 2);
            VRPNManager.Update();
            Host.AssertNear(new Vector3(5, 5, 5), VRPNManager.GetStatus("hand").Basis.O);

            var unset = AddItem(new VRPNItemConfig { Name = "unset" });
            unset.AnalogSeparate = true;    // no tracker server yet to derive a separate one from
            unset.ButtonSeparate = true;
            Assert.True(unset.AnalogDisabled && unset.ButtonDisabled);
        }

        [Fact]
        public void OrientationsRemapTheTrackerAxesToYUp()
        {
            // Each orientation maps the tracker position (1, 2, 3) into Y-up coordinates. With
            // Z_UP_X_RIGHT, x stays, tracker z becomes Y and tracker y becomes -Z, giving (1, 3,
            // -2).
            var position = new Vector3(1, 2, 3);
            var expected = new Dictionary<TrackedItemOrientation, Vector3>
            {
                [TrackedItemOrientation.Y_UP] = new Vector3(1, 2, 3),
                [TrackedItemOrientation.Z_UP_X_LEFT] = new Vector3(-1, 3, 2),
                [TrackedItemOrientation.Z_UP_X_RIGHT] = new Vector3(1, 3, -2),
                [TrackedItemOrientation.Z_UP_Y_LEFT] = new Vector3(-2, 3, -1),
                [TrackedItemOrientation.Z_UP_Y_RIGHT] = new Vector3(2, 3, 1),
            };
            // The identity rotation makes each pass check only the position remap.
            foreach (var pair in expected)
                Host.AssertNear(pair.Value, new Basis3(CommonItemOperations.MatrixFromOrientedPositionQuaternion(position, new Vector4(0, 0, 0, 1), pair.Key)).O);

            // A quarter turn about the tracker's Z, its up, is a quarter turn about Y.
            var turned = new Basis3(CommonItemOperations.MatrixFromOrientedPositionQuaternion(position, new Vector4(0, 0, S, S), TrackedItemOrientation.Z_UP_X_RIGHT));
            Host.AssertNear(new Vector3(0, 0, -1), turned.U);
            Host.AssertNear(Vector3.YAxis, turned.V);

            // Z_UP_Y_LEFT turns the identity a quarter about Y, with axes of unit length.
            var yLeft = new Basis3(CommonItemOperations.MatrixFromOrientedPositionQuaternion(position, new Vector4(0, 0, 0, 1), TrackedItemOrientation.Z_UP_Y_LEFT));
            Host.AssertNear(new Vector3(0, 0, -1), yLeft.U);
            Host.AssertNear(Vector3.YAxis, yLeft.V);
            Host.AssertNear(Vector3.XAxis, yLeft.W);
        }

        [Fact]
        public void AveragingKeepsTheLastPosesAsked()
        {
            var averager = new List<Basis3>();
            Basis3 At(float x) => new Basis3(Vector3.XAxis, Vector3.YAxis, Vector3.ZAxis, new Vector3(x, 0, 0));
            // With room for three poses: 0 alone averages 0, then (0 + 2) / 2 = 1, then (0 + 2 +
            // 4) / 3 = 2.
            Assert.Equal(0, CommonItemOperations.PushAndAverageBasis(At(0), averager, 3).O.X);
            Assert.Equal(1, CommonItemOperations.PushAndAverageBasis(At(2), averager, 3).O.X);
            Assert.Equal(2, CommonItemOperations.PushAndAverageBasis(At(4), averager, 3).O.X);
            // With room for one pose, the earlier pose is dropped and the new one, 9, is the
            // average.
            Assert.Equal(9, CommonItemOperations.PushAndAverageBasis(At(9), new List<Basis3> { At(1) }, 1).O.X);

            // Three reports read in one Update all go through the averager, giving (0 + 2 + 4) / 3
            // = 2.
            AddItem(new VRPNItemConfig { Name = "smooth", TrackerServer = "smooth@localhost", AverageItems = 3 });
            Report("smooth@localhost", 0, 0, 0);
            Report("smooth@localhost", 2, 0, 0);
            Report("smooth@localhost", 4, 0, 0);
            VRPNManager.Update();
            Assert.Equal(2, VRPNManager.GetStatus("smooth").Basis.O.X, 4);
        }

        [Fact]
        public void TheStickHasADeadZoneAndAPowerCurve()
        {
            AddItem(new VRPNItemConfig { Name = "pad", AnalogServer = "pad@localhost" });
            float[] Analogs(params double[] channels)
            {
                VrpnDevices.ReportAnalog("pad@localhost", channels);
                VRPNManager.Update();
                return VRPNManager.GetStatus("pad").Analogs.ToArray();
            }

            // Length 1: the values pass unchanged.
            Assert.Equal(new[] { 0.6f, 0.8f }, Analogs(0.6, 0.8));
            // A length of about 0.28 lies in the dead zone, so both values read 0.
            Assert.Equal(new[] { 0f, 0f }, Analogs(0.2, 0.2));
            var curved = Analogs(0, 0, 0.3, 0.4);       // four channels: the stick is the last two
            // The pair (0.3, 0.4) has length 0.5 and is scaled by 0.25 along the curve, giving
            // 0.075 and 0.1.
            Assert.Equal(0.075f, curved[0], 4);
            Assert.Equal(0.1f, curved[1], 4);
            // Three channels are expected to give zeros, though the first two alone passed
            // unchanged.
            Assert.Equal(new[] { 0f, 0f }, Analogs(0.6, 0.8, 0.5));
        }

        [Fact]
        public void TheHorizonLevelsTheNextPoseAndClearingRestoresIt()
        {
            var item = AddItem(new VRPNItemConfig { Name = "tilted", TrackerServer = "tilted@localhost" });
            // Set before the pose arrives, the horizon levels the next report: a quarter turn
            // about Z comes out with U along X and the position untouched.
            item.SetHorizonCommand.Execute(null);
            Report("tilted@localhost", 1, 2, 3, qz: S, qw: S);
            VRPNManager.Update();
            var levelled = VRPNManager.GetStatus("tilted").Basis;
            Host.AssertNear(Vector3.XAxis, levelled.U);
            Host.AssertNear(new Vector3(1, 2, 3), levelled.O);

            // The levelling holds for later reports, not just the first.
            Report("tilted@localhost", 1, 2, 3, qz: S, qw: S);
            VRPNManager.Update();
            Host.AssertNear(Vector3.XAxis, VRPNManager.GetStatus("tilted").Basis.U);

            // Once cleared, the raw turn shows again: X, turned a quarter about Z, points along Y.
            item.ClearHorizonCommand.Execute(null);
            Report("tilted@localhost", 1, 2, 3, qz: S, qw: S);
            VRPNManager.Update();
            Host.AssertNear(Vector3.YAxis, VRPNManager.GetStatus("tilted").Basis.U);
        }
    }
}
