using UnityEngine;

namespace LanlaLin.Computer
{
    // The desk mouse. While a hand holds it, its movement over the desk (along the computer's right and forward)
    // moves the cursor, kept on the screen, in the content camera's pixel space; the holding hand's MouseClick
    // button presses and releases at the cursor.
    [RequireComponent(typeof(GrabbableItem))]
    public class ComputerMouse : MonoBehaviour
    {
        [SerializeField] private ComputerController _computer;
        // Cursor pixels for each metre the mouse moves.
        [SerializeField] private float _pixelsPerMeter = 2000f;

        private GrabbableItem grabbable;
        private Vector3 lastPosition;
        private Vector2 cursor;

        private void Start()
        {
            grabbable = GetComponent<GrabbableItem>();
            lastPosition = transform.position;
            Camera screen = _computer.ContentRootCamera;
            cursor = new Vector2(screen.pixelWidth, screen.pixelHeight) * 0.5f;
        }

        private void Update()
        {
            Vector3 moved = _computer.transform.InverseTransformDirection(transform.position - lastPosition);
            lastPosition = transform.position;
            if (!grabbable.IsCurrInHand)
            {
                return;
            }
            if (moved.x != 0f || moved.z != 0f)
            {
                Camera screen = _computer.ContentRootCamera;
                cursor = new Vector2(Mathf.Clamp(cursor.x + moved.x * _pixelsPerMeter, 0f, screen.pixelWidth),
                    Mathf.Clamp(cursor.y + moved.z * _pixelsPerMeter, 0f, screen.pixelHeight));
                _computer.MouseMove(cursor);
            }
            TrackedController controller = grabbable.CurrInteractableHand.HandController.TrackedController;
            if (controller.GetButtonDown(TrackedController.ControllerButton.MouseClick))
            {
                _computer.MouseDown(cursor);
            }
            if (controller.GetButtonUp(TrackedController.ControllerButton.MouseClick))
            {
                _computer.MouseUp(cursor);
            }
        }
    }
}
