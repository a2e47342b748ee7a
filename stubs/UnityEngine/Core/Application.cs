// Stand-in for the engine's Application: the player's identity, play state, quitting and the log event.
namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>
        /// Fixed false here, and isPlaying fixed true; Unity reports the actual editor and play
        /// state.
        /// </summary>
        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static string productName { get; set; } = "Game";

        public static string companyName { get; set; } = "";

        public static void Quit()
        {
            if (!EngineLoop.QuitRequested)
            {
                EngineLoop.QuitRequested = true;
                EngineLoop.SendToAll("OnApplicationQuit", null);
            }
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler != null)
            {
                handler(condition, stackTrace, type);
            }
        }
    }
}
