using UnityEngine;

namespace LanlaLin
{
    // Tags a collider as something that can be aimed or looked at, with the item kind it stands for
    // (the laser pistol's safety refuses to fire at listed kinds).
    public class GazeTargetController : MonoBehaviour
    {
        [SerializeField]
        private WorldItemData worldItemData;

        public WorldItemData GetWorldItemData()
        {
            return worldItemData;
        }
    }
}
