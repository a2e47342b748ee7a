/*
 * Spawns a youseeks ball at the spawn point's position and rotation, then completes the effect at
 * once.
 */
using UnityEngine;
using LanlaLin.Brain;
                                                                                         
public class BrainControlledModule_YouseeksTube : BrainControlledModule
{
    //
    // Public Vars
    //
    [SerializeField] GameObject youseeksBallPrefab;
    [SerializeField] Transform youseeksBallSpawnPoint;
    
    //
    // Actions
    //

    public void SpawnYouseeksBall(BrainEffectInstance requestingEffect)
    {
        GameObject ball = (GameObject)GameObject.Instantiate(youseeksBallPrefab, youseeksBallSpawnPoint.position, youseeksBallSpawnPoint.rotation);
        YouseeksBallController youseeksBallController = ball.GetComponent<YouseeksBallController>();
        // The ball is marked as picked up right after spawning. The prefab must have a
        // YouseeksBallController, or GetComponent returns null here.
        youseeksBallController.HasBeenPickedUp = true;

        Complete(requestingEffect);
    }
}
