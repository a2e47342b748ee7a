/*
 * Brings items into the scene at a delivery spot with a materialize effect, and can run that
 * effect in reverse to take an item away before the recycler places it again. The public entry
 * points either move an existing item, instantiate one prefab, or deliver a batch of prefabs one
 * after another. The forward paths end in DeliverSingleItemRoutine, which sets the coil spinner
 * animator around MaterializeHelper's item effect. The colour, timing and material settings go
 * unchanged to both effect directions. When a boundary transform is set, a moved item whose
 * collider bounds contain the boundary point is lifted so that its bottom sits at the boundary
 * height.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using LanlaLin;
using LanlaLin.Audio;


public class PackageDeliveryTeleportSystem : MonoBehaviour
{
    [SerializeField] private Transform CleanupTempTransform;
    [SerializeField] private Transform deliveryLocation;
    [SerializeField] private Material wireframeMaterial;
    [SerializeField] private ParticleSystem[] particleEffects;

    [SerializeField] private Animator coilSpinnerAnimator;
    [SerializeField] private Transform boundary;

    [Header("Color")]
    [SerializeField] private Color initialFrameColor;
    [SerializeField] private Color finalFrameColor;
    [SerializeField] private Color initialWireColor;
    [SerializeField] private Color finalWireColor;
    [SerializeField] private Color initialSolidTintColor;
    [SerializeField] private Color initialSolidEmissionColor;

    [Header("Sound")]
    [SerializeField] private AudioClip appearClip;
    [SerializeField] private AudioSourceHelper audioSourcePreset;

    [Header("Timing")]
    [SerializeField] private float wireFrameFadeDuration = 1f;
    [SerializeField] private float wireFramePauseDuration = 0.25f;
    [SerializeField] private float solidFadeDuration = 0.5f;
    [SerializeField] private float endFadeHangDuration = 0.25f;
    [SerializeField] private float delayBetweenDeliveries = 0.1f;

    /// <summary>
    /// Bounds reused by DeliverExistingItem's floor check; it is reset to zero size at each use.
    /// </summary>
    private Bounds itemAABB = new Bounds();

    /// <summary>
    /// Returns the started coroutine so callers can yield on it. With changeLocation false the item
    /// keeps its place, and the same flag goes to the routine as its changeLocation argument.
    /// </summary>
    public  Coroutine DeliverExistingItem(GameObject item, bool changeLocation = true, Renderer[] extraRenderers = null, bool playSoundEffect = true, bool useBeamPfx = true)
    {
        if (changeLocation)
        {
            item.transform.position = deliveryLocation.position;
            item.transform.rotation = deliveryLocation.rotation;
            item.transform.parent = deliveryLocation.gameObject.GetTransientSceneRoot();

            //Adjust the position if in floor
            if(boundary != null)
            {
                // The box starts as a zero-size point at this system's position, not the item's,
                // and Encapsulate grows it from there; an item with no colliders leaves just that
                // point.
                itemAABB.size = Vector3.zero;
                itemAABB.center = transform.position;
                Collider[] itemColliders = item.GetComponentsInChildren<Collider>();
                for (int i = 0; i < itemColliders.Length; i++)
                {
                    itemAABB.Encapsulate(itemColliders[i].bounds);
                }
                
                // Lift example: boundary at y 0, box centre at y 0.2, extents y 0.5 give a bottom
                // of -0.3 and a lift of 0.3. Translate defaults to the item's own axes, so the
                // lift follows its local up, which matches world up only when deliveryLocation is
                // upright.
                if (itemAABB.Contains(boundary.position) == true)
                {
                    float difference = boundary.position.y - (itemAABB.center.y - itemAABB.extents.y);
                    item.transform.Translate(new Vector3(0f, difference, 0f));
                }
            }
        }
        
        // The spinner is always started here and stopped when the effect ends.
        return StartCoroutine(DeliverSingleItemRoutine(item, true, changeLocation, extraRenderers, true, playSoundEffect, useBeamPfx));
    }

    /// <summary>
    /// The Rigidbody is made kinematic for the whole sequence so physics does not move the item
    /// during the effects; its earlier setting is restored at the end.
    /// </summary>
    public IEnumerator DeliverItemViaRecycler(GameObject item, RecycleSpawnLocation locationToSpawnAt, ItemRecyclingManager manager)
    {
        Rigidbody rb = item.GetComponent<Rigidbody>();
        bool cachedKinematic = false;
        if(rb != null)
        {
            cachedKinematic = rb.isKinematic;
            rb.isKinematic = true;
        }

        // The item is first dematerialized where it stands, with no sound.
        yield return StartCoroutine(DeliverSingleItemBackwardsRoutine(item, false));
        bool needsFreezeInPlace = true;
        bool needsDeliveryEffect = false;
        // The default spot parents the item directly to deliveryLocation, and only this branch
        // asks for the spinner and delivery effect.
        if (locationToSpawnAt.IsDefault)
        {
            item.transform.position = deliveryLocation.position;
            item.transform.rotation = deliveryLocation.rotation;
            item.transform.parent = deliveryLocation;
            needsDeliveryEffect = true;

            //Adjust the position if in floor
            if (boundary != null)
            {
                // Same floor lift as in DeliverExistingItem, but with a local Bounds.
                Bounds aabb = new Bounds(transform.position, Vector3.zero);
                Collider[] colliders = item.GetComponentsInChildren<Collider>();
                for (int i = 0; i < colliders.Length; i++)
                {
                    aabb.Encapsulate(colliders[i].bounds);
                }

                if (aabb.Contains(boundary.position) == true)
                {
                    float adjustment = boundary.position.y - (aabb.center.y - aabb.extents.y);
                    item.transform.Translate(new Vector3(0f, adjustment, 0f));
                }
            }
        }
        else
        {
            // For any other spot the manager places the item; attach-point spawns skip the freeze
            // in place.
            manager.SetupRecycledItemBasedOnSpawnLocation(item, locationToSpawnAt,
                null);

            //If it's a socketable, the position and parent will be overridden anyway, so don't bother lerping back.
            if(locationToSpawnAt.SpawnType == RecycleSpawnLocation.LocationSpawnTypes.LookForAttachpoint)
            {
                needsFreezeInPlace = false;
            }
        }

        //Skip the effect if it's a level thing
        WorldItem wi = item.GetComponent<WorldItem>();
        // Items without a WorldItem, or whose required count comes back as -1 or less, get no
        // forward routine here.
        if (wi != null && manager.NumberOfItemThatNeedsToExistRightNow(wi.Data) > -1)
        {
            // needsFreezeInPlace is passed as changeLocation, and the spinner runs only for the
            // default spot with the object active in the hierarchy.
            yield return StartCoroutine(DeliverSingleItemRoutine(item, true, needsFreezeInPlace, null, needsDeliveryEffect && item.gameObject.activeInHierarchy, true, true));
        }

        if(rb != null)
        {
            rb.isKinematic = cachedKinematic;
        }
    }

    /// <summary>
    /// isFinalItem becomes turnOffEffectwWhenDone, so in a batch the spinner keeps turning between
    /// items and stops after the last one.
    /// </summary>
    public Coroutine DeliverItem(GameObject prefab, bool isFinalItem)
    {
        GameObject instance = (GameObject)Instantiate(prefab, deliveryLocation.position, deliveryLocation.rotation);
        instance.transform.parent = deliveryLocation.gameObject.GetTransientSceneRoot();

        return StartCoroutine(DeliverSingleItemRoutine(instance, isFinalItem));
    }

    public Coroutine DeliverItems(GameObject[] prefabs)
    {
        return StartCoroutine(DeliverItemsRoutine(prefabs));
    }

    /// <summary>
    /// Each item's whole effect finishes before the delay starts; with three prefabs only the third
    /// passes true. The delay also follows the last item, and an empty array does nothing.
    /// </summary>
    private IEnumerator DeliverItemsRoutine(GameObject[] prefabs)
    {
        for (int i = 0; i < prefabs.Length; i++)
        {
            yield return DeliverItem(prefabs[i], (i == prefabs.Length - 1));

            yield return new WaitForSeconds(delayBetweenDeliveries);
        }
    }

    private IEnumerator DeliverSingleItemRoutine(GameObject delivery, bool turnOffEffectwWhenDone = true, bool changeLocation = true, Renderer[] extraRenderers = null, bool doSpinnerEffects = true, bool playSoundEffect = true, bool useBeamPfx = true)
    {
        // Left null when useBeamPfx is false, so the effect gets no beam particles.
        ParticleSystem[] particles = null;
        
        if (doSpinnerEffects)
        {
            SetSpinnerActive(true);
        }

        if (useBeamPfx)
        {
            particles = particleEffects;
        }

        yield return MaterializeHelper.MaterializeItem(this, delivery, wireframeMaterial, particles,
            initialFrameColor, finalFrameColor,
            initialWireColor, finalWireColor,
            initialSolidTintColor, initialSolidEmissionColor,
            wireFrameFadeDuration, wireFramePauseDuration, solidFadeDuration, changeLocation, endFadeHangDuration,
            (playSoundEffect ? appearClip : null), extraRenderers, doSpinnerEffects);

        // This runs whenever the flag is set, even if this routine never started the spinner.
        if (turnOffEffectwWhenDone)
        {
            SetSpinnerActive(false);
        }
    }

    /// <summary>
    /// Always uses the beam particles and the audioSourcePreset, and passes true where the forward
    /// routine passes changeLocation.
    /// </summary>
    private IEnumerator DeliverSingleItemBackwardsRoutine(GameObject delivery, bool playSoundEffect = true)
    {
        yield return MaterializeHelper.MaterializeItemBackwards(this, delivery, wireframeMaterial, particleEffects,
            initialFrameColor, finalFrameColor,
            initialWireColor, finalWireColor,
            initialSolidTintColor, initialSolidEmissionColor,
            wireFrameFadeDuration, wireFramePauseDuration, solidFadeDuration, true, endFadeHangDuration,
            (playSoundEffect ? appearClip : null), audioSourcePreset, null, true);
    }

    private void SetSpinnerActive(bool active)
    {
        if (coilSpinnerAnimator != null)
        {
            coilSpinnerAnimator.SetBool("Spin", active);
        }
    }
}
