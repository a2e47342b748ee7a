using System;
using UnityEngine;

namespace LanlaLin
{
    // Passes this object's trigger enters on as an event.
    public class TriggerEvents : MonoBehaviour
    {
        public event Action<Collider> OnEnterTrigger;

        private void OnTriggerEnter(Collider other)
        {
            if (OnEnterTrigger != null)
            {
                OnEnterTrigger(other);
            }
        }
    }
}
