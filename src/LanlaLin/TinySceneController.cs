using UnityEngine;

namespace LanlaLin
{
    // The root controller of the shrunken (tiny) scene, registered as a unique object so the shrink
    // machine can reach the lever that returns the player to full size.
    public class TinySceneController : MonoBehaviour
    {
        [SerializeField]
        private LeverControlledTeleporter returnLever;

        public LeverControlledTeleporter ReturnLever { get { return returnLever; } }
    }
}
