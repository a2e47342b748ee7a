/*
 * Tracks a combat encounter. At Start, health equals the number of cover children and the enemy
 * count equals the number of enemy children. Damage through ModifyHealth triggers player death
 * once health reaches zero. The last EnemyKilled or any player death destroys this object. Start
 * publishes the static Instance, so callers must wait until it has run.
 */
using LanlaLin;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CombatController : MonoBehaviour
{
    private int currentHealth;
    [SerializeField]
    private Transform coverParent;
    [SerializeField]
    private Transform enemiesParent;
    private int currentNumberOfEnemies;

    public static CombatController Instance;

    void Start()
    {
        Instance = this;
        currentHealth = coverParent.childCount;
        currentNumberOfEnemies = enemiesParent.childCount;
        DeathController.Instance.OnDeath += OnDeath;
    }

    void OnDisable()
    {
        if(DeathController.Instance != null)
        {
            DeathController.Instance.OnDeath -= OnDeath;
        }
    }

    void OnDeath()
    {
        if(gameObject != null)
        {
            Destroy(gameObject);
        }
    }

    public void ModifyHealth(int damage)
    {
        currentHealth -= damage;
        if(currentHealth <= 0)
        {
            DeathController.Instance.PlayerDeath();
        }
    }

    public void EnemyKilled()
    {
        currentNumberOfEnemies--;
        if(currentNumberOfEnemies <= 0)
        {
            Destroy(gameObject);
        }
    }
}
