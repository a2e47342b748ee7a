/*
 * Squash-and-stretch wobble. Each frame it averages the root's recent velocity and turns the
 * wobbler toward the direction of motion, while the content keeps the root's rotation. Slowing
 * down, falling asleep or a call to Wobble raises an intensity, which then drives a looping curve
 * into the wobbler's scale and decays over time.
 */
using UnityEngine;

namespace LanlaLin
{
    public class WibblyWobbly : MonoBehaviour
    {
        /// <summary>
        /// Smoothed speeds below 0.01 units per second do not turn the wobbler.
        /// </summary>
        private const float SPEED_THRESHOLD = .01f;
        private const float SPEED_ROTATION_RATIO = 1.0f;
        private const float DECELERATION_INTENSITY_RATIO = .65f;
        /// <summary>
        /// Read in Awake to size the velocity buffer and later used as the averaging divisor.
        /// </summary>
        private int VELOCITY_HISTORY_LENGTH = 5;
        [SerializeField] private Transform _root;
        [SerializeField] private Transform _wobbler;
        [SerializeField] private Transform _content;
        private bool scaleIsDefault = true;
        [SerializeField] private float _amplitude = .5f;
        [SerializeField] private float _frequency = 5f;
        [SerializeField] private float _decay = 1f;
        private Vector3 _prevPosition;
        private float _phase;
        private float _intensity;
        /// <summary>
        /// Flat tangents through -0.5, 0.5 and -0.5 over one unit give a smooth wave that repeats
        /// every 1.0 of phase, with -0.5 at phase 0.
        /// </summary>
        private AnimationCurve _sinusoid = new AnimationCurve(
            new Keyframe(0, -.5f, 0, 0),
            new Keyframe(.5f, .5f, 0, 0),
            new Keyframe(1, -.5f, 0, 0))
        {
            preWrapMode = WrapMode.Loop,
            postWrapMode = WrapMode.Loop
        };

        private Vector3[] _velocityHistory;
        /// <summary>
        /// Write position in the circular velocity buffer.
        /// </summary>
        private int currentVelocityHistoryIndex;
        private Rigidbody _rigidbody;
        private float _prevSmoothSpeed;


        private void Awake()
        {
            this._velocityHistory = new Vector3[VELOCITY_HISTORY_LENGTH];
            _rigidbody = GetComponent<Rigidbody>();
            // Falls back to a Rigidbody on a parent when there is none on this object.
            if (_rigidbody == null) _rigidbody = GetComponentInParent<Rigidbody>();
        }

        private void Start()
        {
            // Seeds the previous position so that the first velocity is not measured from the
            // origin.
            this._prevPosition = this._root.position;
        }


        public void Wobble()
        {
            Wobble(Vector3.zero);
        }

        public void Wobble(Vector3 direction)
        {
            // A zero direction keeps the wobbler's current facing.
            if (direction != Vector3.zero)
            {
                SetWobblerDirection(direction);
            }

            // Restarts the wobble at full strength from the start of the curve.
            this._intensity = 1.0f;
            this._phase = 0.0f;
        }


        private Vector3 GetSmoothVelocity()
        {
            //Get a smooth velocity for animation purposes.
            Vector3 velocity = (this._root.position - this._prevPosition) / Time.deltaTime;
            // The velocity is measured over one frame; storing the position makes the next call
            // measure the next frame.
            this._prevPosition = this._root.position;
            _velocityHistory[currentVelocityHistoryIndex] = velocity;
            currentVelocityHistoryIndex++;
            // Wraps 0 to 4 for the default length of 5.
            if (currentVelocityHistoryIndex > VELOCITY_HISTORY_LENGTH - 1)
            {
                currentVelocityHistoryIndex = 0;
            }

            //Get an average velocity to smooth super tiny movements.
            var averageVelocity = Vector3.zero;
            for (int i = 0; i < VELOCITY_HISTORY_LENGTH; i++)
            {
                averageVelocity += _velocityHistory[i];
            }

            // Until the buffer fills, the empty slots count as zero. Example: a first-frame
            // velocity of 1 averages to 0.2.
            averageVelocity /= VELOCITY_HISTORY_LENGTH;
            return averageVelocity;
        }

        private void SetWobblerDirection(Vector3 direction)
        {
            // LookAt aims the wobbler's forward along the direction; the content is then set back
            // to the root's rotation, so only the scaling axes turn.
            this._wobbler.LookAt(this._wobbler.position + direction);
            this._content.rotation = this._root.rotation;
        }

        private void Update()
        {
            // Rigidbody isn't neccesarily going to be on the same object as our wibbly wobbly script

            bool canUseRigidbodySimulation = true;
            // With no Rigidbody the velocity path always runs; a sleeping Rigidbody takes the else
            // branch instead.
            if (_rigidbody != null && _rigidbody.IsSleeping()) canUseRigidbodySimulation = false;

            if (canUseRigidbodySimulation)
            {
                // Get smooth velocity
                Vector3 smoothVelocity = GetSmoothVelocity();
                float smoothSpeed = smoothVelocity.magnitude;

                // Slerp the wibbler toward the smoothed velocity, with speed in rads/sec determined by
                // the speed of the velocity.
                if (smoothSpeed >= SPEED_THRESHOLD)
                {
                    // The blend fraction is deltaTime * max(0.1, speed). Example: speed 2 at 0.02
                    // s per frame moves 0.04 of the way each frame.
                    var direction = Vector3.Slerp(this._wobbler.forward, smoothVelocity.normalized,
                        Time.deltaTime * Mathf.Max(.1f, smoothSpeed * SPEED_ROTATION_RATIO));
                    SetWobblerDirection(direction);
                }

                // Specify the intensity: (deceleration intensity ratio) * the deceleration,
                // or (deceleration = Slower then prevSpeed), but don't decrease the current intensity value.
                _intensity = Mathf.Clamp((_prevSmoothSpeed - smoothSpeed) * DECELERATION_INTENSITY_RATIO, _intensity, 1f);

                // Example for the clamp above: a drop from 1.5 to 0.5 gives 0.65, and speeding up
                // cannot lower the current intensity.
                _prevSmoothSpeed = smoothSpeed;
            }
            else
            {
                // Falling asleep counts as stopping from the last speed; because that speed is
                // then zeroed, the kick happens only once. Example: a previous speed of 1 gives
                // 0.65.
                _intensity = Mathf.Clamp(_prevSmoothSpeed * DECELERATION_INTENSITY_RATIO, _intensity, 1f);
                _prevSmoothSpeed = 0f;
            }

            if (this._intensity > 0)
            {
                // X and Y use 60% of the amplitude, and Z, along the direction of motion, reads
                // the curve 0.3 earlier. Example: amplitude 0.5, intensity 1, phase 0 gives scaleX
                // 0.85 and scaleZ about 1.07.
                var scaleX = 1.0f + this._sinusoid.Evaluate(this._phase) * this._amplitude * this._intensity * .6f;
                var scaleZ = 1.0f + this._sinusoid.Evaluate(this._phase - .3f) * this._amplitude * this._intensity;

                _wobbler.localScale = new Vector3(scaleX, scaleX, scaleZ);
                this.scaleIsDefault = false;

                // With the defaults the phase runs 5 cycles per second and the intensity falls by
                // 1 per second, so a full wobble lasts about one second.
                this._phase += Time.deltaTime * this._frequency;
                this._intensity -= this._decay * Time.deltaTime;
            }
            else if (!this.scaleIsDefault)
            {
                // The scale is written back to one only once, guarded by scaleIsDefault.
                this._wobbler.localScale = Vector3.one;
                this.scaleIsDefault = true;
            }
        }
    }
}
