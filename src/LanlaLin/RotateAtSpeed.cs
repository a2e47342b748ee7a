using UnityEngine;

namespace LanlaLin
{
    // Spins this transform about its own axes at a constant speed while enabled.
    public class RotateAtSpeed : MonoBehaviour
    {
        // Degrees per second about the local x, y and z axes.
        [SerializeField]
        private Vector3 speed;

        public void SetSpeed(Vector3 speed)
        {
            this.speed = speed;
        }

        private void Update()
        {
            transform.Rotate(speed * Time.deltaTime, Space.Self);
        }
    }
}
