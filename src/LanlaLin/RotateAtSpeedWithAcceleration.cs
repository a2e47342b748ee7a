using UnityEngine;

namespace LanlaLin
{
    // Spins this transform about its own axes, speeding up or slowing down toward the target speed
    // at a fixed rate.
    public class RotateAtSpeedWithAcceleration : MonoBehaviour
    {
        // Target speed in degrees per second about the local x, y and z axes.
        [SerializeField]
        private Vector3 speed;

        // Degrees per second gained or lost each second.
        [SerializeField]
        private float acceleration = 90f;

        private Vector3 currentSpeed;

        public void SetSpeed(Vector3 speed)
        {
            this.speed = speed;
        }

        private void Update()
        {
            currentSpeed = Vector3.MoveTowards(currentSpeed, speed, acceleration * Time.deltaTime);
            transform.Rotate(currentSpeed * Time.deltaTime, Space.Self);
        }
    }
}
