using LanlaLin;
using UnityEngine;

/// <summary>
/// Not LanlaLin specific, but specific to Breed and its smart watch system. Flips the watch based on the
/// player's handedness.
/// </summary>
public class SmartWatchAttachPointPointer : MonoBehaviour
{
    public AttachablePoint AttachPoint { get { return _attachPoint; } }

    [SerializeField] private AttachablePoint _attachPoint = null;

    private HandController hand = null;

    private void Awake()
    {
        // Looked up only on this GameObject. Without a HandController here, the watch never flips.
        hand = GetComponent<HandController>();
    }

    private void OnEnable()
    {
        if(hand != null)
        {
            hand.OnHandednessChange += HandednessChange;
        }
    }

    private void OnDisable()
    {
        if(hand != null)
        {
            hand.OnHandednessChange -= HandednessChange;
        }
    }

    private void HandednessChange(Handedness handedness)
    {
        // A negative X scale mirrors the attach point for the right hand. Scale is set only on a
        // handedness change and is not set at enable.
        if( handedness == Handedness.Right)
        {
            AttachPoint.transform.localScale = new Vector3(-1, 1, 1);
        }
        else if(handedness == Handedness.Left)
        {
            AttachPoint.transform.localScale = Vector3.one;
        }
    }
}
