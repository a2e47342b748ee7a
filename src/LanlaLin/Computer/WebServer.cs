using UnityEngine;

namespace LanlaLin.Computer
{
    // A simulated server on the in-game network, reachable at its address while it exists.
    public class WebServer : MonoBehaviour
    {
        [SerializeField] private string _address;

        protected virtual void Awake()
        {
            ComputerNetwork.Register(_address, this);
        }

        private void OnDestroy()
        {
            ComputerNetwork.Unregister(_address, this);
        }
    }
}
