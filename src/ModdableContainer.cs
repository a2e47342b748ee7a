/*
 * Tracks the item mods on a container's fluid and clears them once the container is found empty
 * after fluid leaves. While enabled, it listens to a particle collection zone, and each removal
 * restarts a short check that first waits for any running vomit routine. A separate gated routine
 * handles vomiting an item while the container is held and the fluid matches printerFluidData.
 */
using System.Collections;
using UnityEngine;
using LanlaLin;
using System.Collections.Generic;

/// <summary>
/// Provides the needed functionality to make a container "moddable," which will change the
/// mods on the fluid stored in the container when new particles of certain types are added.
/// </summary>
public class ModdableContainer : MonoBehaviour
{
    /// <summary>
    /// Created once and only cleared, never reassigned, so callers holding the Mods reference keep
    /// seeing the same object.
    /// </summary>
    private ItemMods mods = new ItemMods();

    // Properties.
    #region Properties

    /// <summary>
    /// Gets the mods on the fluid in this container.
    /// </summary>
    public ItemMods Mods
    {
        get { return mods; }
    }

    #endregion

    [SerializeField] [Header("References")]
    private ParticleCollectionZone collectionZone;

    [SerializeField]
    private GrabbableItem grabbable;

    [SerializeField]
    private WorldItemData printerFluidData;

    [SerializeField]
    private FluidContainerController FluidContainerController;

    private Coroutine emptiedRoutine;

    private float timeOfLastVomitItem;

    [SerializeField] [Header("Vomit Settings")]
    [Tooltip("Time to wait before spawning item once vomitting has started")]
    private float vomitItemDelay = 3;

    [SerializeField]
    [Tooltip("The minimum amount of time needed to pass before vomiting another item")]
    private float vomitItemRate = 4;

    [SerializeField]
    [Tooltip("The Clip to play when item starts to vomit")]
    private AudioClip vomitItemClip;

    [SerializeField]
    [Tooltip("The Delay From when barfing starts to when to play the clip")]
    private float vomitItemClipDelay;

    private Coroutine vomitObjRoutine;

    // Event registration.
    private void OnEnable()
    {
        // Subscribed here and removed in OnDisable, so a disabled container does not react to the
        // zone.
        collectionZone.OnParticleIsCollecting += FluidAddedToContainer;
        collectionZone.OnParticlesBeingRemoved += FluidRemovedFromContainer;
    }

    private void OnDisable()
    {
        collectionZone.OnParticleIsCollecting -= FluidAddedToContainer;
        collectionZone.OnParticlesBeingRemoved -= FluidRemovedFromContainer;
    }

    private void FluidAddedToContainer(ParticleCollectionZone zone, WorldItemData fluidData, float amount)
    {
    }

    private void FluidRemovedFromContainer(ParticleCollectionZone pcz)
    {
        // Restarting the routine on each removal means a burst of removals leads to a single
        // emptiness check, 0.2 seconds after the last one.
        if (emptiedRoutine != null)
            StopCoroutine(emptiedRoutine);

        emptiedRoutine = StartCoroutine(ContainerEmptiedRoutine());
    }

    private IEnumerator ContainerEmptiedRoutine()
    {
        yield return new WaitForSeconds(0.2f);

        // Mods are not cleared while an item is being vomited.
        while (vomitObjRoutine != null)
        {
            yield return new WaitForEndOfFrame();
        }
        // Only a container that reports exactly 0 percent full loses its mods.
        if (FluidContainerController.FluidFullPercent == 0)
            mods.Clear();
    }

    private void VomitItem(WorldItemData fluidData)
    {
        // timeOfLastVomitItem starts at 0, so with the default rate of 4 the first vomit needs
        // Time.time above 4 seconds.
        bool waitedEnoughBetweenBarfs = Time.time > timeOfLastVomitItem + vomitItemRate;
        if (!waitedEnoughBetweenBarfs)
            return;

        //If Already Spitting Something Out
        if (vomitObjRoutine != null)
            return;

        //Not Being Held
        if (!grabbable.IsCurrInHand)
            return;

        vomitObjRoutine = StartCoroutine(VomitItemRoutine(fluidData));
        // The time is recorded only when a vomit actually starts.
        timeOfLastVomitItem = Time.time;
    }

    private IEnumerator VomitItemRoutine(WorldItemData fluidData)
    {
        // Any other fluid finishes after one frame and clears the handle, so a later call can run.
        if (fluidData != printerFluidData)
        {
            yield return null;
            vomitObjRoutine = null;
            yield break;
        }
        
        // Invoke by method name schedules the sound apart from this coroutine, after
        // vomitItemClipDelay seconds.
        Invoke("PlayVomitItemSound", vomitItemClipDelay);

        yield return new WaitForSeconds(vomitItemDelay);
        // Clearing the handle allows vomiting again and lets a waiting emptiness check proceed.
        vomitObjRoutine = null;
    }

    private void PlayVomitItemSound ()
    {
    }

}
