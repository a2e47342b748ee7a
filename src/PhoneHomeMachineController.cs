/*
 * Runs a machine that completes once enough items sit in its two attach points and a correct large
 * lightbulb is in its bulb socket. Attach events from the three points update a counter and a bulb
 * flag. Each accepted attach calls CheckComplete, which, when both conditions hold, disables the
 * first point's SpeakNSpell device, starts the satellite particles, plays the call clip and
 * reports a USED world event after the clip's length. PlayMachineDestruction hides listed objects
 * and attached items, plays a destroy effect and deactivates the machine once it ends; OnEnable
 * shows them again.
 */
using UnityEngine;
using System.Collections;
using LanlaLin;
using LanlaLin.Audio;

public class PhoneHomeMachineController : MonoBehaviour
{
    [SerializeField] private WorldItem worldItem;
    [SerializeField] private AttachablePoint attachPoint1;
    [SerializeField] private AttachablePoint attachPoint2;
    [SerializeField] private AttachablePoint largeLightBulbAttachPoint;
    /// <summary>
    /// Compared with the combined attach count of both points, not per point.
    /// </summary>
    [SerializeField] private int requiredNumberOfAttachedItems = 2;
    [SerializeField] private WorldItemData lightbulbData;
    [SerializeField] private LampController lampController;
    [SerializeField] private ParticleSystem sparkPFX;
    [SerializeField] private ParticleSystem satellitePFX;

    [SerializeField] private ParticleSystem destroyPFX;
    [SerializeField] private GameObject[] objectsToDisableOnDestroy;
    [SerializeField] private AttachablePoint[] attachablePointsOnDestroy;

    [SerializeField] private AudioClip sparkSound;
    [SerializeField] private AudioClip phoneHome_Call;

    /// <summary>
    /// Every attach event on either point adds one, and nothing here subtracts.
    /// </summary>
    private int numberOfAttachedItems = 0;
    private bool lightBulbAttached;

    private void OnEnable()
    {
        attachPoint1.OnObjectWasAttached += OnAttach;
        attachPoint2.OnObjectWasAttached += OnAttach;
        largeLightBulbAttachPoint.OnObjectWasAttached += LightBulbAttached;


        // Shows again whatever PlayMachineDestruction hid, so a re-enabled machine is whole.
        for (int i = 0; i < objectsToDisableOnDestroy.Length; i++)
        {
            objectsToDisableOnDestroy[i].SetActive(true);
        }

        for (int i = 0; i < attachablePointsOnDestroy.Length; i++)
        {
            for (int j = 0; j < attachablePointsOnDestroy[i].AttachedItems.Count; j++)
            {
                attachablePointsOnDestroy[i].AttachedItems[j].gameObject.SetActive(true);
            }
        }

        // Satellite particles stay off until CheckComplete succeeds.
        satellitePFX.Stop();
    }

    private void OnDisable()
    {
        attachPoint1.OnObjectWasAttached -= OnAttach;
        attachPoint2.OnObjectWasAttached -= OnAttach;
        largeLightBulbAttachPoint.OnObjectWasAttached -= LightBulbAttached;
    }

    private void OnAttach(AttachablePoint point, AttachableItem item)
    {
        //There is a player behavior that requires the large lightbulb be removable, dumb, but for now, just making these not pickupable should (fortunately) work?
        item.PickupableItem.enabled = false;

        // With the default of 2, one item in each point or two attach events on one point meet the
        // count.
        numberOfAttachedItems++;

        CheckComplete();
    }

    private void LightBulbAttached(AttachablePoint point, AttachableItem item)
    {
        WorldItem wi = item.GetComponent<WorldItem>();

        // Unity's Vector3 equality allows only a tiny tolerance, so a bulb scaled even slightly
        // away from 2 is rejected.
        if (wi != null && wi.Data == lightbulbData && item.transform.localScale == Vector3.one * 2f)
        {
            // The accepted bulb loses its ShatterOnCollision component and its pickup, and powers
            // the lamp.
            ShatterOnCollision soc = item.GetComponent<ShatterOnCollision>();
            if (soc != null)
            {
                Destroy(soc);
            }
            item.PickupableItem.enabled = false;
            lightBulbAttached = true;
            lampController.SetPowered(true);
            CheckComplete();
        }
        else
        {
            //The wrong lightbulb or an oil lamp was placed
            item.PickupableItem.enabled = true;
            // A rejected item clears the flag and unpowers the lamp without calling CheckComplete,
            // so a correct bulb has to be attached afterward.
            lightBulbAttached = false;
            lampController.SetPowered(false);

            if (sparkPFX != null)
            {
                sparkPFX.Play();
            }

            if (sparkSound != null)
            {
                AudioManager.Instance.Play(sparkSound, sparkPFX.transform);
            }
        }
    }

    private void CheckComplete()
    {
        // Example: two attach events plus an accepted bulb meet both conditions.
        if (numberOfAttachedItems >= requiredNumberOfAttachedItems && lightBulbAttached)
        {
            // The first item in attachPoint1 is expected to carry a SpeakNSpellController, and its
            // device is switched off.
            attachPoint1.GetAttachedObject(0).GetComponent<SpeakNSpellController>().isDeviceDisabled = true;
            satellitePFX.Play();
            AudioManager.Instance.Play(phoneHome_Call, attachPoint1.transform.position);
            // The USED event waits as many seconds as the call clip lasts.
            TimeManager.Invoke(EventComplete, phoneHome_Call.length);
        }
    }

    private void EventComplete()
    {
        WorldEventsManager.Instance.EventOccurredSingleItem(worldItem.Data, "USED");
    }

    /// <summary>
    /// Unlike OnEnable, this skips null entries.
    /// </summary>
    public void PlayMachineDestruction()
    {
        for (int i = 0; i < objectsToDisableOnDestroy.Length; i++)
        {
            if (objectsToDisableOnDestroy[i] != null)
            {
                objectsToDisableOnDestroy[i].SetActive(false);
            }
        }

        for (int i = 0; i < attachablePointsOnDestroy.Length; i++)
        {
            for (int j = 0; j < attachablePointsOnDestroy[i].AttachedItems.Count; j++)
            {
                if (attachablePointsOnDestroy[i].AttachedItems[j] != null)
                {
                    attachablePointsOnDestroy[i].AttachedItems[j].gameObject.SetActive(false);
                }
            }
        }

        satellitePFX.Stop();
        destroyPFX.Play();
        // Waits for the particle system's set duration, then deactivates the machine, which runs
        // OnDisable and removes its attach handlers.
        StartCoroutine(DisableMachineAfterDestruction(destroyPFX.duration));
    }

    private IEnumerator DisableMachineAfterDestruction(float animTime)
    {
        yield return new WaitForSeconds(animTime);

        gameObject.SetActive(false);
    }
}
