/*
 * Runs the box that hands out Youseeks balls and keeps track of the Youseeks that spawn from them.
 * Pressing its button opens the box, unless it is already open or in tutorial mode. Opening clears
 * any loose balls in the collection zone and loads one fresh ball onto the attach point. It then
 * plays the open animation and sound. Detaching that ball closes the box again after a delay.
 * Balls clone a copy of the Youseeks prefab that is preloaded inactive in Start. Each spawned
 * Youseeks reports back through YouseeksSpawned, and the box unsubscribes it when it dies.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;
using LanlaLin.Teleportation;

public class YouseeksBoxController : MonoBehaviour
{
    [SerializeField] private PushableButton button;

    [SerializeField] GameObject youseeksPrefab;
    /// <summary>
    /// Limit on live Youseeks; YouseeksSpawned kills the oldest once the list exceeds it.
    /// </summary>
    [SerializeField] int maxYouseeks = 4;

    [SerializeField] GameObject closedArt;
    [SerializeField] GameObject openArt;

    [SerializeField] Animator animator;
    [SerializeField] AnimationClip closeAnimation;
    [SerializeField] AttachablePoint youseeksBallAttachPoint;
    [SerializeField] ItemCollectionZone itemCollectionZone;
    [SerializeField] WorldItemData youseeksBallWItemData;

    [SerializeField] AudioClip youSeeksBoxOpenClip;
    [SerializeField] AudioClip youSeeksBoxCloseClip;

    private List<YouseeksController> activeYouseeks;
    private bool isClosing;

    private bool isOpen;
    private bool hasEverBeenOpened;
    private bool isTutorial;

    public List<YouseeksController> ActiveYouseeks
    {
        get { return activeYouseeks; }
    }

    public int ActiveYouseeksCount
    {
        get { return activeYouseeks.Count; }
    }

    public bool IsTutorial
    {
        get { return isTutorial; }
        set { isTutorial = value; }
    }

    public bool HasEverBeenOpened
    {
        get { return hasEverBeenOpened; }
    }

    private WorldItemData worldItemData;

    private GameObject preloadedYouseeksPrefab;

    public GameObject PreloadedYouseeksPrefab
    {
        get { return preloadedYouseeksPrefab; }
    }

    #region MonoBehaviour
    void Awake()
    {
        // The animator stays off while the box is closed and is enabled only for the open and
        // close animations.
        animator.enabled = false;
        worldItemData = GetComponent<WorldItem>().Data;
        activeYouseeks = new List<YouseeksController>();

        // Set art state for fresh start
        SetArtState(false);
    }

    private void Start()
    {
        // Cloned by balls through PreloadedYouseeksPrefab; it is null until Start runs.
        preloadedYouseeksPrefab = Instantiate(youseeksPrefab, this.GetTransientSceneRoot()) as GameObject;
        preloadedYouseeksPrefab.SetActive(false);
    }

    void OnEnable()
    {
        button.OnButtonPushed += OnButtonPushed;
        youseeksBallAttachPoint.OnObjectWasDetached += MeeseeksBallDetached;

        GlobalStorage.Instance.TeleportationController.OnTeleport += PlayerTeleport;
    }

    private void OnDisable()
    {
        button.OnButtonPushed -= OnButtonPushed;
        youseeksBallAttachPoint.OnObjectWasDetached -= MeeseeksBallDetached;
        if(GlobalStorage.no_instantiate_instance != null && GlobalStorage.no_instantiate_instance.TeleportationController != null)
            GlobalStorage.no_instantiate_instance.TeleportationController.OnTeleport -= PlayerTeleport;
    }
    #endregion

    private void OnButtonPushed(PushableButton button)
    {
        // In tutorial mode a push only raises the activation event and never opens the box.
        if (isTutorial)
        {
            DoActivationEvent();
            return;
        }

        if (isOpen)
            return;

        isOpen = true;
        hasEverBeenOpened = true;

        youseeksBallAttachPoint.enabled = true;

        // Any loose balls already in the collection zone are destroyed, so opening always leaves
        // just the one refilled ball.
        if (itemCollectionZone.DoesItemCollectionZoneContainAtLeastOneUnitOf(youseeksBallWItemData))
        {
            for (int i = 0; i < itemCollectionZone.ItemsInCollection.Count; ++i)
            {
                if (itemCollectionZone.ItemsInCollection[i] == null)
                {
                    continue;
                }

                if (itemCollectionZone.ItemsInCollection[i].InteractableItem.WorldItemData == youseeksBallWItemData)
                {
                    Destroy(itemCollectionZone.ItemsInCollection[i].gameObject);
                }
            }
        }

        youseeksBallAttachPoint.RefillOneItemImmediate();
        SetArtState(true);

        // The button's rigidbody stays kinematic until CloseYouseeksBox finishes the close
        // animation.
        this.button.Rigidbody.isKinematic = true;
        animator.enabled = true;
        animator.SetBool("Open", true);

        DoActivationEvent();

        // Relies on the refill above having placed a ball at index 0; only that ball is made
        // pickable.
        youseeksBallAttachPoint.AttachedItems[0].GetComponent<PickupableItem>().enabled = true;

        AudioManager.Instance.Play(youSeeksBoxOpenClip, transform, 1.0f, 1);
    }

    public void DoActivationEvent()
    {
        WorldEventsManager.Instance.EventOccurredSingleItem(worldItemData, "ACTIVATED");
    }

    void MeeseeksBallDetached(AttachablePoint attachablePoint, AttachableItem attachableItem)
    {
        youseeksBallAttachPoint.enabled = false;
        // Disabling the point stops it from taking items back while the box closes.
        StartCoroutine(CloseYouseeksBox());
    }

    IEnumerator CloseYouseeksBox()
    {
        // Repeated detaches while a close is running do not start a second close sequence.
        if (isClosing)
            yield break;

        isClosing = true;

        yield return new WaitForSeconds(1f);

        isOpen = false;
        animator.SetBool("Open", false);
        AudioManager.Instance.Play(youSeeksBoxCloseClip, transform, 1.0f, 1);

        // The art swaps to closed only once the close animation has had its full length to play.
        yield return new WaitForSeconds(closeAnimation.length);

        isClosing = false;
        button.Rigidbody.isKinematic = false;
        animator.enabled = false;
        SetArtState(false);
    }

    public void YouseeksSpawned(YouseeksBallController ball, YouseeksController newYouseeks)
    {
        newYouseeks.OnYouseeksDeath += YouseeksDeath;
        activeYouseeks.Add(newYouseeks);

        // Example with maxYouseeks 4: adding a fifth makes Count 5, so index 0, the oldest, dies;
        // its death callback runs YouseeksDeath, which removes it and brings Count back to 4.
        if (activeYouseeks.Count > maxYouseeks)
        {
            activeYouseeks[0].Death();
        }
    }

    private void YouseeksDeath(YouseeksController deadYouseeks)
    {
        deadYouseeks.OnYouseeksDeath -= YouseeksDeath;
        activeYouseeks.Remove(deadYouseeks);
    }

    private void PlayerTeleport(TeleportZone fromZone, TeleportZone toZone)
    {
        for (int i = 0; i < activeYouseeks.Count; i++)
        {
            activeYouseeks[i].ResetMirror();
        }
    }

    public void KillAllActiveYouseeks()
    {
        // Iterates from the end because each Death call removes that entry from the list through
        // the death callback.
        for (int i = activeYouseeks.Count - 1; i >= 0; i--)
        {
            activeYouseeks[i].Death();
        }
    }

    private void SetArtState(bool isOpen)
    {
        openArt.SetActive(isOpen);
        closedArt.SetActive(!isOpen);
    }
}
