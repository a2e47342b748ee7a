// Stand-in for the engine's Input: key state that the host or a test sets; nothing is pressed by default.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly Dictionary<KeyCode, int> downFrame = new Dictionary<KeyCode, int>();
        static readonly Dictionary<KeyCode, int> upFrame = new Dictionary<KeyCode, int>();

        // Presses or releases a key; GetKeyDown and GetKeyUp answer true in the next frame that runs.
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key))
            {
                downFrame[key] = Time.frameCount + 1;
            }
            else if (!pressed && held.Remove(key))
            {
                upFrame[key] = Time.frameCount + 1;
            }
        }

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            int frame;
            return downFrame.TryGetValue(key, out frame) && frame == Time.frameCount;
        }

        public static bool GetKeyUp(KeyCode key)
        {
            int frame;
            return upFrame.TryGetValue(key, out frame) && frame == Time.frameCount;
        }
    }

    /// <summary>
    /// Only some of the engine's key codes are declared here, each with the engine's numeric value.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        Tab = 9,
        BackQuote = 96,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        RightBracket = 93,
        A = 97,
        B = 98,
        C = 99,
        D = 100,
        E = 101,
        F = 102,
        P = 112,
        Q = 113,
        S = 115,
        V = 118,
        W = 119,
        X = 120,
        Z = 122,
        F11 = 292,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308
    }
}
