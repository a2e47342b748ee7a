// Stand-in for InControl's InputControl: one axis or button of a device, read as a value.
namespace InControl
{
    public class InputControl
    {
        public float Value { get; internal set; }

        public static implicit operator float(InputControl control)
        {
            return control.Value;
        }
    }
}
