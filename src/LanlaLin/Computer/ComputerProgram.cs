/*
 * Base for the apps the PC runs. Awake finds the nearest ComputerController above it. The
 * controller then passes the cursor to each enabled program through SendMouseMove and
 * SendMouseDown, which hand it on to the overridable OnMouseMove and OnMouseDown.
 */
using UnityEngine;

namespace LanlaLin.Computer
{
    // An app running on the PC, somewhere under its ComputerController; gets the cursor input.
    public abstract class ComputerProgram : MonoBehaviour
    {
        private ComputerController computer;

        public ComputerController Computer { get { return computer; } }

        /// <summary>
        /// A subclass that overrides Awake must call base.Awake, or Computer stays null.
        /// </summary>
        protected virtual void Awake()
        {
            computer = GetComponentInParent<ComputerController>();
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnMouseDown(Vector2 cursorPos)
        {
        }

        protected virtual void OnMouseMove(Vector2 cursorPos)
        {
        }

        internal void SendMouseDown(Vector2 cursorPos)
        {
            OnMouseDown(cursorPos);
        }

        internal void SendMouseMove(Vector2 cursorPos)
        {
            OnMouseMove(cursorPos);
        }
    }
}
