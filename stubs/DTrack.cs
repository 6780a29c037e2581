// Replacement for Sylano.DTrack, the maker's DTrack reader: listens for DTrack's ASCII output on a
// UDP port and parses the newest frame's 6dcal, 6d and 6df2 lines.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Sylano.Math3D;

namespace Sylano.DTrack
{
    public enum DTrackError
    {
        None,
        NoData,
        UnreadableFrame
    }

    public class DTrackBody
    {
        public bool Visible { get; internal set; }
        /// <summary>In metres.</summary>
        public Vector3 Translation { get; internal set; }
        /// <summary>x, y, z, w.</summary>
        public Vector4 Quaternion { get; internal set; }
    }

    public class DTrackFlystick : DTrackBody
    {
        public bool[] Buttons { get; internal set; } = new bool[0];
        /// <summary>Controller values from -1 to 1.</summary>
        public float[] Axis { get; internal set; } = new float[0];
    }

    public class DTrackReader
    {
        private readonly UdpClient _socket;
        private readonly Stopwatch _sinceDatagram = new Stopwatch();
        private DTrackError _lastError = DTrackError.NoData;

        public DTrackReader(int port)
        {
            _socket = new UdpClient(port);
        }

        public DTrackBody[] Bodies { get; private set; }
        public DTrackFlystick[] Flysticks { get; private set; }

        public event EventHandler LastErrorChanged;

        public DTrackError LastError
        {
            get { return _lastError; }
            private set
            {
                if (value == _lastError)
                    return;
                _lastError = value;
                LastErrorChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Takes every datagram waiting, without blocking, and reads the newest. With none, the last
        /// frame and error stay: DTrack sends at its own rate, so only a second without a datagram
        /// is NoData.
        /// </summary>
        public void Read()
        {
            byte[] newest = null;
            var from = new IPEndPoint(IPAddress.Any, 0);
            while (_socket.Available > 0)
                newest = _socket.Receive(ref from);

            if (newest == null)
            {
                if (_sinceDatagram.ElapsedMilliseconds > 1000)
                    LastError = DTrackError.NoData;
                return;
            }
            _sinceDatagram.Restart();

            try
            {
                Parse(Encoding.ASCII.GetString(newest));
                LastError = DTrackError.None;
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                LastError = DTrackError.UnreadableFrame;
            }
        }

        public void Shutdown()
        {
            _socket.Close();
        }

        /// <summary>
        /// Reads one frame into new arrays, sized by the calibrated bodies and defined flysticks;
        /// items absent from the frame stay not visible.
        /// </summary>
        private void Parse(string frame)
        {
            var lines = frame.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Split(new[] { ' ' }, 2)).Where(words => words.Length == 2).ToArray();
            int calibrated = Bodies?.Length ?? 0;
            foreach (var words in lines.Where(words => words[0] == "6dcal"))
                calibrated = (int)Numbers(words[1])[0];

            var bodies = New<DTrackBody>(calibrated);
            var flysticks = New<DTrackFlystick>(Flysticks?.Length ?? 0);
            foreach (var words in lines)
            {
                if (words[0] == "6d")
                {
                    foreach (var item in Items(words[1], 3))
                        ReadPose(bodies[(int)item[0][0]], item[0][1], item[1], item[2]);
                }
                else if (words[0] == "6df2")
                {
                    flysticks = New<DTrackFlystick>((int)Numbers(words[1].Split('[')[0])[0]);
                    foreach (var item in Items(words[1], 4))
                        ReadFlystick(flysticks[(int)item[0][0]], item);
                }
            }
            Bodies = bodies;
            Flysticks = flysticks;
        }

        /// <summary>Each item's bracketed groups, size groups an item: [id qu][...][...].</summary>
        private static double[][][] Items(string rest, int size)
        {
            var groups = Regex.Matches(rest, @"\[([^\]]*)\]").Cast<Match>().Select(m => Numbers(m.Groups[1].Value)).ToArray();
            if (groups.Length % size != 0)
                throw new FormatException("incomplete item");
            return Enumerable.Range(0, groups.Length / size).Select(i => groups.Skip(i * size).Take(size).ToArray()).ToArray();
        }

        private static void ReadPose(DTrackBody body, double quality, double[] position, double[] rotation)
        {
            body.Visible = quality >= 0;
            body.Translation = new Vector3((float)position[0] / 1000, (float)position[1] / 1000, (float)position[2] / 1000);
            body.Quaternion = QuaternionOf(rotation);
        }

        private static void ReadFlystick(DTrackFlystick flystick, double[][] item)
        {
            ReadPose(flystick, item[0][1], item[1], item[2]);
            int buttonCount = (int)item[0][2], axisCount = (int)item[0][3];
            int words = (buttonCount + 31) / 32;
            flystick.Buttons = Enumerable.Range(0, buttonCount).Select(b => (((long)item[3][b / 32] >> (b % 32)) & 1) != 0).ToArray();
            flystick.Axis = Enumerable.Range(0, axisCount).Select(a => (float)item[3][words + a]).ToArray();
        }

        /// <summary>b0..b8 hold the rotation matrix column by column.</summary>
        private static Vector4 QuaternionOf(double[] b)
        {
            double m00 = b[0], m10 = b[1], m20 = b[2], m01 = b[3], m11 = b[4], m21 = b[5], m02 = b[6], m12 = b[7], m22 = b[8];
            double trace = m00 + m11 + m22;
            double x, y, z, w;
            if (trace > 0)
            {
                double s = Math.Sqrt(trace + 1) * 2;
                w = s / 4; x = (m21 - m12) / s; y = (m02 - m20) / s; z = (m10 - m01) / s;
            }
            else if (m00 > m11 && m00 > m22)
            {
                double s = Math.Sqrt(1 + m00 - m11 - m22) * 2;
                w = (m21 - m12) / s; x = s / 4; y = (m01 + m10) / s; z = (m02 + m20) / s;
            }
            else if (m11 > m22)
            {
                double s = Math.Sqrt(1 + m11 - m00 - m22) * 2;
                w = (m02 - m20) / s; x = (m01 + m10) / s; y = s / 4; z = (m12 + m21) / s;
            }
            else
            {
                double s = Math.Sqrt(1 + m22 - m00 - m11) * 2;
                w = (m10 - m01) / s; x = (m02 + m20) / s; y = (m12 + m21) / s; z = s / 4;
            }
            return new Vector4((float)x, (float)y, (float)z, (float)w);
        }

        private static double[] Numbers(string text)
        {
            return text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(word => double.Parse(word, CultureInfo.InvariantCulture)).ToArray();
        }

        private static T[] New<T>(int count) where T : new()
        {
            return Enumerable.Range(0, count).Select(i => new T()).ToArray();
        }
    }
}
