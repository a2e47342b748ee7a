/*
 * Makes a held light reveal hidden renderers. Grabbing shows the light effect and enables the
 * trigger; each BlackLightEquationController found in the trigger is switched on and remembered.
 * Leaving the trigger switches one off, and releasing the light switches off all remembered ones
 * and clears the set.
 */
using System.Collections.Generic;
using UnityEngine;
using LanlaLin;

public class BlackLight : MonoBehaviour 
{
    [SerializeField]
    private PickupableItem pickupable;
    [SerializeField]
    private Collider trigger;
    [SerializeField]
    private WorldItem worldItem;

    [SerializeField]
    private GameObject lightEffect;

    /// <summary>
    /// A set, so the repeated OnTriggerStay calls store each controller only once.
    /// </summary>
    private readonly HashSet<BlackLightEquationController> litControllers = new HashSet<BlackLightEquationController>();
    
    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps exactly one handler pair while
    /// enabled.
    /// </summary>
    void OnEnable ()
    {
        pickupable.OnGrabbed += OnGrabbed;
        pickupable.OnReleased += OnReleased;
    }
    
    void OnDisable ()
    {
        pickupable.OnGrabbed -= OnGrabbed;
        pickupable.OnReleased -= OnReleased;
    }

    void OnGrabbed(GrabbableItem item)
    {
        lightEffect.SetActive(true);
        trigger.enabled = true;
    }

    void OnReleased(GrabbableItem item)
    {
        lightEffect.SetActive(false);
        trigger.enabled = false;
        foreach (BlackLightEquationController lit in litControllers)
        {
            // Skips controllers destroyed while lit.
            if (lit != null)
            {
                lit.ToggleState(false);
            }
        }
        litControllers.Clear();
    }
    
    void OnTriggerStay(Collider other)
    {
        BlackLightEquationController effected = other.GetComponent<BlackLightEquationController>();
        if (effected != null)
        {
            effected.ToggleState(true);
            litControllers.Add(effected);
            // OnTriggerStay runs every physics step per overlapping collider, so this event is
            // raised repeatedly while a controller stays lit, not once.
            LanlaLin.WorldEventsManager.Instance.EventOccurredSingleItem(worldItem.Data, "ACTIVATED");
        }
    }

    void OnTriggerExit(Collider other)
    {
        BlackLightEquationController effected = other.GetComponent<BlackLightEquationController>();
        if (effected != null)
        {
            effected.ToggleState(false);
            litControllers.Remove(effected);
        }
    }
}
