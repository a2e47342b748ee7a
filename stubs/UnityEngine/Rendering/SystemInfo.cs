// Stand-in for the engine's SystemInfo: describes the device; there is no graphics card, as when the engine runs without graphics.
namespace UnityEngine
{
    public sealed class SystemInfo
    {
        public static string graphicsDeviceName
        {
            get { return "Null Device"; }
        }
    }
}
