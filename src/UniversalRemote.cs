/*
 * When the remote's button is pushed while the remote is held, casts a ray forward from FirePoint
 * and raises a POINTED_AT world event from the remote to each WorldItem the ray hits.
 */
using UnityEngine;
using LanlaLin;

public class UniversalRemote : MonoBehaviour {
    
    [SerializeField] private Transform FirePoint;
    [SerializeField] private PushableButton remoteButton;

    private int layerMask = Physics.DefaultRaycastLayers;

    public void PushButton()
    {
        if (gameObject.GetComponent<PickupableItem>().IsCurrInHand)
        {
            Ray ray = new Ray(FirePoint.transform.position, transform.forward);
            // RaycastNonAlloc fills at most these 10 slots, with hits up to 1000 units away,
            // triggers included.
            RaycastHit[] hits = new RaycastHit[10];
            
            if (Physics.RaycastNonAlloc(ray, hits, 1000f, layerMask, QueryTriggerInteraction.Collide) > 0)
            {
                for (int i = 0; i < hits.Length; i++)
                {
                    // Slots past the hit count keep default values with a null transform, which
                    // this check skips.
                    if (hits[i].transform != null)
                    {
                        WorldItem item = hits[i].transform.GetComponent<WorldItem>();
                        if (item != null)
                        {
                            WorldEventsManager.Instance.EventOccurredItemAppliedToItem(gameObject.GetComponent<InteractableItem>().WorldItemData, item.Data, "POINTED_AT");
                        }
                    }
                }
            }
        }
    }

    private void OnEnable()
    {
        remoteButton.OnButtonPushed += OnRemoteButtonPushed;
    }

    private void OnDisable()
    {
        remoteButton.OnButtonPushed -= OnRemoteButtonPushed;
    }

    void OnRemoteButtonPushed(PushableButton obj)
    {
        print("Pushed");
        PushButton();
    }

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
