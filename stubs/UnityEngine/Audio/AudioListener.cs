// Stand-in for the engine's AudioListener: marks where the player hears from; nothing is heard.
namespace UnityEngine
{
    public class AudioListener : Behaviour
    {
    }
}
