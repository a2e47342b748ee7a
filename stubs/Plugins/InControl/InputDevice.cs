// Stand-in for InControl's InputDevice: a gamepad's controls; the null device's controls all read 0.
namespace InControl
{
    /// <summary>
    /// Only eight controls here; InControl's device has many more, such as Action1.
    /// </summary>
    public class InputDevice
    {
        public static readonly InputDevice Null = new InputDevice();

        public InputControl LeftStickX { get; } = new InputControl();
        public InputControl RightStickY { get; } = new InputControl();
        public InputControl DPadX { get; } = new InputControl();
        public InputControl DPadY { get; } = new InputControl();
        public InputControl LeftBumper { get; } = new InputControl();
        public InputControl RightBumper { get; } = new InputControl();
        public InputControl LeftTrigger { get; } = new InputControl();
        public InputControl RightTrigger { get; } = new InputControl();
    }
}
