// Stand-in for the host's gamepad. The device is not rebuilt: a test or the example queues statuses,
// and Update() hands out the next one, null when none is waiting. Statuses go to the gamepad last
// initialized, so a late tick of an earlier one gets none.
using System.Collections.Concurrent;

namespace Sylano.VSN.Infra.Devices
{
    public class GamepadStatus
    {
        public bool IsButtonStart { get; set; }
        public bool IsButtonBack { get; set; }
        public bool IsButtonA { get; set; }
        public bool IsButtonB { get; set; }
        public bool IsButtonX { get; set; }
        public bool IsButtonY { get; set; }
        public bool IsLeftShoulder { get; set; }
        public bool IsRightShoulder { get; set; }
        public bool IsDirectionalPadLeft { get; set; }
        public bool IsDirectionalPadRight { get; set; }
        public bool IsDirectionalPadUp { get; set; }
        public bool IsDirectionalPadDown { get; set; }
        /// <summary>-1 to 1.</summary>
        public float LeftThumbX { get; set; }
        public float LeftThumbY { get; set; }
    }

    public class GamepadDevice
    {
        private static GamepadDevice _current;
        private readonly ConcurrentQueue<GamepadStatus> _statuses = new ConcurrentQueue<GamepadStatus>();

        public static void Queue(GamepadStatus status) => _current._statuses.Enqueue(status);

        public void Init(int index) => _current = this;

        public GamepadStatus Update() => _statuses.TryDequeue(out var status) ? status : null;

        public void Shutdown() { }
    }
}
