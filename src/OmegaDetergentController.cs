/*
 * On the first grab of the item, plays a one-time effect: it activates an effect object, fades a
 * light up and back down, plays a sound, and hands deactivation of the object to
 * TimeManager.Invoke with a delay of 10.
 */
using UnityEngine;
using LanlaLin;
using System.Collections;

public class OmegaDetergentController : MonoBehaviour
{
    [Header("First Time Effect")]
    [SerializeField] private PickupableItem pickupableItem;
    [SerializeField] private GameObject angelicGameObject;
    [SerializeField] private Light angelicLight;
    [SerializeField] private LanlaLin.Audio.AudioSourceHelper angelicAudioSourceHelper;
    private bool isFirstTime = true;

    private void OnEnable()
    {
        pickupableItem.OnGrabbed += ItemGrabbed;
    }

    private void OnDisable()
    {
        pickupableItem.OnGrabbed -= ItemGrabbed;
    }

    private void ItemGrabbed(GrabbableItem obj)
    {
        // isFirstTime is cleared after the first grab, so later grabs do nothing.
        if (isFirstTime)
        {
            StartAngelicEffect();
            isFirstTime = false;
        }
    }

    private void StartAngelicEffect()
    {
        // turn on the objects
        angelicGameObject.SetActive(true);

        // start the fade in/out of light
        StartCoroutine(AngelicLightFadeInOut());

        // play the sound
        angelicAudioSourceHelper.Play();

        // start routing to turn things off
        TimeManager.Invoke(DisableAngelicFX, 10);
    }

    private void DisableAngelicFX()
    {
        angelicGameObject.SetActive(false);
    }

    private IEnumerator AngelicLightFadeInOut()
    {
        float effectTime = 0;
        // Intensity rises linearly from 0 toward 8 over 5 seconds of effectTime, giving 4 at 2.5
        // seconds, and both loops end early if the light has been destroyed.
        while (effectTime < 5 && angelicLight != null)
        {
            angelicLight.intensity = Mathf.Lerp(0, 8, effectTime / 5);
            effectTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        // start going from 8 back to zero
        while (effectTime >= 0 && angelicLight != null)
        {
            // effectTime now counts back down from about 5, so the ramp reverses over roughly the
            // same time, and Lerp clamps any overshoot above 5 to 8.
            angelicLight.intensity = Mathf.Lerp(0, 8, effectTime / 5);
            effectTime -= Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
    }
}
