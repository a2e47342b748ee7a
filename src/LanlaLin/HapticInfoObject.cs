namespace LanlaLin
{
    // One vibration pattern a HapticsController plays: a pulse length in microseconds sent every
    // frame, for a number of seconds or, without a length, until it is removed or deactivated. It
    // is active from construction. A permanent one stays with its controller while inactive, so a
    // later Restart plays it again.
    public class HapticInfoObject
    {
        private readonly float lengthSeconds;
        private float elapsedSeconds;

        public float PulseRateMicroSec { get; set; }

        internal bool IsActive { get; private set; }

        internal bool IsPermanent { get; private set; }

        public HapticInfoObject(float pulseRateMicroSec) : this(pulseRateMicroSec, 0f)
        {
        }

        public HapticInfoObject(float pulseRateMicroSec, float lengthSeconds)
        {
            PulseRateMicroSec = pulseRateMicroSec;
            this.lengthSeconds = lengthSeconds;
            IsActive = true;
        }

        public void Restart()
        {
            elapsedSeconds = 0f;
            IsActive = true;
        }

        public void DeactiveHaptic()
        {
            IsActive = false;
        }

        public void SetAsPermanent()
        {
            IsPermanent = true;
        }

        // A timed pattern ends once its length has passed.
        internal void Advance(float deltaTime)
        {
            elapsedSeconds += deltaTime;
            if (lengthSeconds > 0f && elapsedSeconds >= lengthSeconds)
            {
                IsActive = false;
            }
        }
    }
}
