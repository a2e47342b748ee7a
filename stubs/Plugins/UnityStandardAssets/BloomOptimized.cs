// Stand-in for Standard Assets' BloomOptimized image effect: a camera component that can be switched off; nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class BloomOptimized : MonoBehaviour
    {
    }
}
