/*
 * Keeps one explosion instance ready so that triggering it only moves and activates the object
 * instead of instantiating it during play.
 */
using LanlaLin.Brain;
using UnityEngine;

public class BrainControlledModule_RicksCarExplosion : BrainControlledModule
{
    [SerializeField]
    private GameObject explosionToSpawn;

    [SerializeField]
    private Transform transformToSpawnObjectAt;

    private GameObject preloadedExplosion;

    public override void Awake()
    {
        base.Awake();

        // Created inactive under the transient scene root in Awake, before any effect can request
        // it.
        preloadedExplosion = (GameObject)Instantiate(explosionToSpawn, this.GetTransientSceneRoot());
        preloadedExplosion.SetActive(false);
    }

    public void SpawnExplosion(BrainEffectInstance requestingEffect)
    {
        // Unity treats a destroyed instance as null too, so a fresh one is created here as a
        // fallback.
        if (preloadedExplosion == null)
        {
            preloadedExplosion = (GameObject)Instantiate(explosionToSpawn, this.GetTransientSceneRoot());
            Debug.LogWarning("Rick's car didn't have an explosion preloaded so it had to instantiate a new one.", gameObject);
        }

        preloadedExplosion.transform.position = transformToSpawnObjectAt.position;
        preloadedExplosion.SetActive(true);

        Complete(requestingEffect);
    }

}
