using UnityEngine;

namespace LanlaLin
{
    // Marks a surface on which a thrown Youseeks ball spawns a helper, while this component is enabled.
    public class YouseeksSurfaceSpawner : MonoBehaviour
    {
    }
}
