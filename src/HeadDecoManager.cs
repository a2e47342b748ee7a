/*
 * Gives access to the head's glasses and hat attach points and clears them on request. CleanUp
 * detaches the first item from each occupied point and destroys it when asked; the pet accessor's
 * point is handled only when destroying or when detachButtmouth is set.
 */
using LanlaLin;

/// <summary>Handles attachment points for the player's head: glasses and hat.</summary>
public class HeadDecoManager : UnityEngine.MonoBehaviour
{
    [UnityEngine.SerializeField]
    private AttachablePoint glassesAttachPoint;
    [UnityEngine.SerializeField]
    private AttachablePoint hatAttachPoint;
    [UnityEngine.SerializeField]
    private AttachPointAccessor spacePetAttachAcessor;

    public AttachablePoint GlassesAttachPoint
    {
        get
        {
            return this.glassesAttachPoint;
        }
    }

    public AttachablePoint HatAttachPoint
    {
        get
        {
            return this.hatAttachPoint;
        }
    }

    public void CleanUp(bool destroyAttachedObjects = false, bool detachButtmouth = false)
    {
        if (this.glassesAttachPoint.IsOccupied)
        {
            // Only the first attached item is detached and optionally destroyed.
            AttachableItem attachableItem = this.glassesAttachPoint.AttachedItems[0];
            attachableItem.Detach(false, false);
            if (destroyAttachedObjects)
                UnityEngine.Object.Destroy(attachableItem.gameObject);
        }

        if (this.hatAttachPoint.IsOccupied)
        {
            AttachableItem attachableItem = this.hatAttachPoint.AttachedItems[0];
            attachableItem.Detach(false, false);
            if (destroyAttachedObjects)
                UnityEngine.Object.Destroy(attachableItem.gameObject);
        }
        // With neither flag set, the pet point is left alone; a missing accessor or an empty point
        // ends the method here.
        if (destroyAttachedObjects || detachButtmouth)
        {
            if (this.spacePetAttachAcessor == null || !this.spacePetAttachAcessor.Point.IsOccupied)
                return;
            AttachableItem attachableItem = this.spacePetAttachAcessor.Point.AttachedItems[0];
            attachableItem.Detach(false, false);
            if (destroyAttachedObjects)
                UnityEngine.Object.Destroy(attachableItem.gameObject);
        }
    }
}
