// Stand-in for TextMesh Pro's TMP_FontAsset: a font asset, only passed around and assigned.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
    }
}
