using System.Collections;
using UnityEngine;

namespace LanlaLin.Computer
{
    // The in-game PC. Booting instantiates the OS prefab (desktop, windows, programs) under the
    // screen root, so every boot starts the programs afresh; shutting down destroys it. The hard
    // drive keeps its data across power cycles. Input arrives as cursor points in the screen
    // camera's pixel space through MouseMove, MouseDown and MouseUp.
    public class ComputerController : MonoBehaviour
    {
        [SerializeField] private Camera _contentRootCamera;
        [SerializeField] private Transform _contentRoot;
        [SerializeField] private GameObject _osPrefab;
        [SerializeField] private ComputerSpeaker _audio;
        [SerializeField] private float _bootDuration = 2f;

        private readonly ComputerHardDrive hardDrive = new ComputerHardDrive();
        private readonly ComputerNetwork network = new ComputerNetwork();
        private bool isOn;
        private Coroutine bootCoroutine;
        private GameObject runningOS;
        private Canvas specialScreen;
        private ComputerClickable pressedClickable;

        public Camera ContentRootCamera { get { return _contentRootCamera; } }
        public ComputerHardDrive HardDrive { get { return hardDrive; } }
        public ComputerNetwork Network { get { return network; } }
        public ComputerSpeaker Audio { get { return _audio; } }

        // Devices are components in the computer's hierarchy.
        public T GetDevice<T>() where T : Component
        {
            return GetComponentInChildren<T>(true);
        }

        public void TurnOn(bool immediate)
        {
            // A fried power supply gives no power.
            PSUDevice psu = GetDevice<PSUDevice>();
            if (isOn || (psu != null && psu.IsFried))
            {
                return;
            }
            isOn = true;
            if (immediate)
            {
                Boot();
            }
            else
            {
                bootCoroutine = StartCoroutine(BootAsync());
            }
        }

        public void TurnOff()
        {
            if (!isOn)
            {
                return;
            }
            isOn = false;
            if (bootCoroutine != null)
            {
                StopCoroutine(bootCoroutine);
                bootCoroutine = null;
            }
            if (specialScreen != null)
            {
                specialScreen.gameObject.SetActive(false);
                specialScreen = null;
            }
            if (runningOS != null)
            {
                Destroy(runningOS);
                runningOS = null;
            }
            pressedClickable = null;
            _audio.Stop();
        }

        // A full-screen canvas (e.g. an error screen) over everything; it takes no input and
        // stays until the computer turns off.
        public void ShowSpecialScreen(Canvas screen)
        {
            specialScreen = screen;
            screen.gameObject.SetActive(true);
        }

        private IEnumerator BootAsync()
        {
            yield return new WaitForSeconds(_bootDuration);
            bootCoroutine = null;
            Boot();
        }

        private void Boot()
        {
            runningOS = Instantiate(_osPrefab, _contentRoot, false);
            runningOS.SetActive(true);
        }

        // The topmost enabled clickable under the point: UI draws later hierarchy entries on top.
        public ComputerClickable GetClickableAt(Vector2 point)
        {
            if (runningOS == null || specialScreen != null)
            {
                return null;
            }
            ComputerClickable hit = null;
            foreach (ComputerClickable clickable in runningOS.GetComponentsInChildren<ComputerClickable>())
            {
                if (clickable.enabled && clickable.HitTest(point, _contentRootCamera))
                {
                    hit = clickable;
                }
            }
            return hit;
        }

        public void MouseMove(Vector2 point)
        {
            foreach (ComputerProgram program in RunningPrograms())
            {
                program.SendMouseMove(point);
            }
        }

        // Pressed fires on the button going down over a clickable; Clicked fires on release over
        // the same clickable.
        public void MouseDown(Vector2 point)
        {
            foreach (ComputerProgram program in RunningPrograms())
            {
                program.SendMouseDown(point);
            }
            pressedClickable = GetClickableAt(point);
            if (pressedClickable != null)
            {
                pressedClickable.RaisePressed();
            }
        }

        public void MouseUp(Vector2 point)
        {
            ComputerClickable pressed = pressedClickable;
            pressedClickable = null;
            if (pressed != null && GetClickableAt(point) == pressed)
            {
                pressed.RaiseClicked();
            }
        }

        private ComputerProgram[] RunningPrograms()
        {
            if (runningOS == null || specialScreen != null)
            {
                return new ComputerProgram[0];
            }
            return System.Array.FindAll(runningOS.GetComponentsInChildren<ComputerProgram>(), p => p.enabled);
        }
    }
}
