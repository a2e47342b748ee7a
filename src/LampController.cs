/*
 * Drives a lamp's light from two inputs: a power flag and whatever sits at the first slot of an
 * attach point. RefreshLight recomputes the state on start, on power changes and on attach or
 * detach, lighting only when a light bulb is attached and power is on.
 */
using UnityEngine;

using LanlaLin;

public class LampController : MonoBehaviour {

	[SerializeField]
    private AttachablePoint attachPoint;
    [SerializeField]
    private Light lightSource;

    private bool isPowered;
	
    private void OnEnable ()
    {
        attachPoint.OnObjectWasAttached += AttachPoint_OnObjectWasAttached;
        attachPoint.OnObjectWasDetached += AttachPoint_OnObjectWasDetached;
    }

    private void OnDisable()
    {
        attachPoint.OnObjectWasAttached -= AttachPoint_OnObjectWasAttached;
        attachPoint.OnObjectWasDetached -= AttachPoint_OnObjectWasDetached;
    }

    private void Start()
    {
        RefreshLight();
    }

    public void SetPowered(bool isPowered)
    {
        this.isPowered = isPowered;
        RefreshLight();
        
    }

    private void RefreshLight()
    {
        // Only the first attached object is checked; e.g. powered with a bulb at index 0 lights,
        // powered with nothing attached stays dark.
        if(attachPoint.NumAttachedItems > 0)
        {
            LightBulbController controller = attachPoint.GetAttachedObject(0).GetComponent<LightBulbController>();
            if(controller != null)
            {
                controller.SetPower(isPowered);

                lightSource.gameObject.SetActive(isPowered);
            }
            else
            {
                lightSource.gameObject.SetActive(false);
            }
        }
        else
        {
            lightSource.gameObject.SetActive(false);
        }
    }

    private void AttachPoint_OnObjectWasAttached(AttachablePoint point, AttachableItem item)
    {
        RefreshLight();
    }

    private void AttachPoint_OnObjectWasDetached(AttachablePoint point, AttachableItem item)
    {
        RefreshLight();

        // The detached bulb is switched off too, since RefreshLight no longer sees it.
        LightBulbController controller = item.GetComponent<LightBulbController>();
        if(controller != null)
        {
            controller.SetPower(false);
        }
    }
}
