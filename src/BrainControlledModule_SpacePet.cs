/*
 * Brain effects control the space pet through its controller, its intelligence and its voice. Most
 * methods forward one call and complete at once. FixateOnObject, Cheer and PrepareToDie instead
 * start coroutines that complete the effect later, when the path ends, the cheer state is left, or
 * the pet's death preparation finishes. Scene objects are looked up by UniqueObjectData at call
 * time.
 */
using System.Collections;
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Brain;
using UnityEngine;

public class BrainControlledModule_SpacePet : BrainControlledModule
{
    [SerializeField]
    private SpacePetController pet = null;

    [SerializeField]
    private SpacePetIntelligence petIntelligence = null;

    [SerializeField]
    private SpacePetVoiceController petVoiceController = null;

    public void Sleep(BrainEffectInstance requestingEffect, float duration)
    {
        petIntelligence.GoToSleep(duration);
        Complete(requestingEffect);
    }

    /// <summary>
    /// Only sets the flag on the pet controller; nothing here restores it later.
    /// </summary>
    public void TogglVulnerability(BrainEffectInstance requestingEffect, bool vulnerability)
    {
        pet.IsVulnerable = vulnerability;
        Complete(requestingEffect);
    }

    public void FixateOnObject(BrainEffectInstance requestingEffect, UniqueObjectData fixatedObjectData, UniqueObjectData fixationHoverPointData)
    {
        Transform fixatedObject = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<Transform>(fixatedObjectData);
        Transform fixationHoverPoint = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<Transform>(fixationHoverPointData);

        // Escaping the grab happens even when the target lookup fails.
        pet.ForceEscapeGrab();

        if (fixatedObject != null)
        {
            // A single hover node pairs the hover point with the fixated object, so the pet
            // follows a one-step path.
            List<SpacePetHoverNode> pathToFollow = new List<SpacePetHoverNode>()
            {
                new SpacePetHoverNode(fixationHoverPoint, fixatedObject)
            };

            petIntelligence.FollowPath(pathToFollow, true);
            StartCoroutine(WaitForPathToCompleteAsync(requestingEffect));
        }
        else
        {
            Debug.LogError("Could not find object to fixate on.");
            Complete(requestingEffect);
        }
    }

    private IEnumerator WaitForPathToCompleteAsync(BrainEffectInstance requestingEffect)
    {
        // Stops waiting as soon as the intelligence has no path or reports the end reached, so a
        // path cleared elsewhere also ends the wait.
        while (petIntelligence.HasPathToFollow && !petIntelligence.ReachedEndOfPath)
        {
            yield return null;
        }

        // The null check lets the coroutine run without an effect to complete.
        if (requestingEffect != null)
        {
            Complete(requestingEffect);
        }
    }

    public void StopFixating(BrainEffectInstance requestingEffect)
    {
        petIntelligence.StopFollowingPath();
        Complete(requestingEffect);
    }

    public void Poop(BrainEffectInstance requestingEffect)
    {
        pet.Poop();
        Complete(requestingEffect);
    }

    public void Cheer(BrainEffectInstance requestingEffect)
    {
        petIntelligence.Cheer();
        // StartCoroutine runs the wait up to its first check immediately, so if Cheer has not yet
        // set the Cheering state the effect completes within this same call.
        StartCoroutine(WaitForCheerAsync(requestingEffect));
    }

    private IEnumerator WaitForCheerAsync(BrainEffectInstance requestingEffect)
    {
        while (petIntelligence.CurrentStateID == SpacePetState.Cheering)
        {
            yield return null;
        }

        Complete(requestingEffect);
    }

    public void GoHome(BrainEffectInstance requestingEffect)
    {
        pet.GoHome();
        Complete(requestingEffect);
    }

    public void Die(BrainEffectInstance requestingEffect, UniqueObjectData deathPointData)
    {
        // The death point's world position and rotation are passed, not the transform itself.
        Transform deathPoint = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<Transform>(deathPointData);
        pet.Die(deathPoint.position, deathPoint.rotation);
        Complete(requestingEffect);
    }

    public void PrepareToDie(BrainEffectInstance requestingEffect, UniqueObjectData hoverPointData, UniqueObjectData lookPointData)
    {
        // Both positions are read once here, so later movement of those transforms does not affect
        // the preparation.
        StartCoroutine(PrepareToDieAsync(requestingEffect, UniqueObjectManager.Instance.GetComponentByUniqueObjectData<Transform>(hoverPointData).position,
            UniqueObjectManager.Instance.GetComponentByUniqueObjectData<Transform>(lookPointData).position));
    }

    private IEnumerator PrepareToDieAsync(BrainEffectInstance requestingEffect, Vector3 hoverPoint, Vector3 lookPoint)
    {
        // Completion waits until whatever pet.PrepareToDie yields has finished.
        yield return pet.PrepareToDie(hoverPoint, lookPoint);
        Complete(requestingEffect);
    }

    public void PlayVoiceTrigger(BrainEffectInstance requestingEffect, SpacePetVoiceTrigger spacePetVoiceTrigger)
    {
        petVoiceController.PlayVoiceTrigger(spacePetVoiceTrigger);
        Complete(requestingEffect);
    }

    public void BecomeFull(BrainEffectInstance requestingEffect)
    {
        pet.IsFull = true;
        Complete(requestingEffect);
    }

    public void BecomeConstipated(BrainEffectInstance requestingEffect)
    {
        pet.IsConstipated = true;
        Complete(requestingEffect);
    }
}
