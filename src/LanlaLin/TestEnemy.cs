using UnityEngine;

namespace LanlaLin
{
    // A test target for explosives: direct hits take off health, and it drops out (deactivates) once
    // the health is gone.
    public class TestEnemy : MonoBehaviour
    {
        [SerializeField]
        private float health = 100f;

        public void DirectHit(float damage, Vector3 hitPoint, DamageInstigator instigator)
        {
            health -= damage;
            Debug.Log(name + " hit for " + damage + " at " + hitPoint + ", health left " + health);
            if (health <= 0f)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
