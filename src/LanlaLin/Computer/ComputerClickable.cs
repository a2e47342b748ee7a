using System;
using UnityEngine;

namespace LanlaLin.Computer
{
    // A clickable rectangle on the PC screen. The computer hit-tests it against its RectTransform,
    // then against an IComputerClickableCustomHitBox on the same object if there is one. A
    // clickable with a window set opens that window when clicked (a desktop shortcut).
    public class ComputerClickable : MonoBehaviour
    {
        public event Action<ComputerClickable> Clicked;
        public event Action<ComputerClickable> Pressed;

        [SerializeField] private ComputerWindow _opensWindow;

        private ComputerProgram program;

        public ComputerProgram Program
        {
            get
            {
                if (program == null)
                {
                    program = GetComponentInParent<ComputerProgram>();
                }
                return program;
            }
        }

        internal bool HitTest(Vector2 point, Camera cam)
        {
            if (!RectTransformUtility.RectangleContainsScreenPoint(transform as RectTransform, point, cam))
            {
                return false;
            }
            IComputerClickableCustomHitBox hitBox = GetComponent<IComputerClickableCustomHitBox>();
            return hitBox == null || hitBox.CheckHit(this, point);
        }

        internal void RaisePressed()
        {
            if (Pressed != null)
            {
                Pressed(this);
            }
        }

        internal void RaiseClicked()
        {
            if (Clicked != null)
            {
                Clicked(this);
            }
            if (_opensWindow != null)
            {
                _opensWindow.Open();
            }
        }
    }
}
