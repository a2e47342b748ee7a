using UnityEngine;

namespace LanlaLin
{
    // Holds the CassetteData of a spawned cassette object.
    public class CassetteDataContainer : MonoBehaviour
    {
        [SerializeField]
        private CassetteData cassetteData;

        public void Init(CassetteData data)
        {
            cassetteData = data;
        }
    }
}
