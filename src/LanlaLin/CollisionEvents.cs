using System;
using UnityEngine;

namespace LanlaLin
{
    // Passes this object's collision enters on as an event.
    public class CollisionEvents : MonoBehaviour
    {
        public event Action<Collision> OnEnterCollision;

        private void OnCollisionEnter(Collision collision)
        {
            if (OnEnterCollision != null)
            {
                OnEnterCollision(collision);
            }
        }
    }
}
