/*
 * Swaps a wrist model for an opened-wrist prefab instance and back. OpenWrist works only in play
 * mode and only when not already open. It creates the prefab under the spawn location, resets its
 * local transform, hands the animated hand controller to an OpenWristInteractionHandler if one is
 * present, hides the model and plays a sound. ResetWrist shows the model again, optionally with a
 * materialize effect, destroys the instance and clears isOpen. Context menu entries run both from
 * the inspector.
 */
using UnityEngine;

using LanlaLin;

public class WristOpener : MonoBehaviour
{
    [SerializeField]
    private AnimatedHandController animatedHandController;
    [SerializeField]
    private GameObject WristModel;
    [SerializeField]
    private GameObject WristOpenPrefab;
    /// <summary>
    /// Holds the spawned instance, and a live reference blocks a second spawn.
    /// </summary>
    private GameObject WristOpen;
    [SerializeField]
    private Transform PrefabSpawnLocation;
    [SerializeField]
    private AttachablePoint WatchPoint;
    [SerializeField]
    private AudioClip squirtSoundClip;

    [SerializeField]
    private Material wireframeMaterial = null;

	[SerializeField, Header("Color")]
	private Color initialFrameColor, finalFrameColor, initialWireColor, finalWireColor, initialSolidTintColor, initialSolidEmissionColor;
	[SerializeField]
	private AudioClip growSound = null;

    private bool isOpen;
    public bool IsOpen
    {
        get
        {
            return isOpen;
        }
    }
    [ContextMenu ("Open Wrist")]
    public void OpenWrist ()
    {
        if(!Application.isPlaying)
        {
            Debug.LogWarning("Cannot perform action when not in play mode.", this);
            return;
        }

        if(!isOpen)
        {
            if(WristOpen != null)
            {
                // isOpen is false but an instance still exists, so nothing is spawned.
                Debug.LogWarning("Tried to open wrist but reference to wrist was not null.", this);
                return;
            }

            WristOpen = Instantiate(WristOpenPrefab, 
                PrefabSpawnLocation.position, PrefabSpawnLocation.rotation, PrefabSpawnLocation) as GameObject;

            // After parenting, these put the instance exactly at the spawn point with unit scale,
            // whatever the prefab root holds.
            WristOpen.transform.localPosition = Vector3.zero;
            WristOpen.transform.localRotation = Quaternion.identity;
            WristOpen.transform.localScale = Vector3.one;

            OpenWristInteractionHandler owih = WristOpen.GetComponent<OpenWristInteractionHandler>();

            if (owih != null)
            {
                owih.Init(animatedHandController);
            }

            WristOpen.RemoveCloneFromName();

            WristModel.SetActive(false);
            WristOpen.SetActive(true);

            // The sound is tied to the opened wrist's transform.
            LanlaLin.Audio.AudioManager.Instance.Play(squirtSoundClip, WristOpen.transform);
            isOpen = true;
        }
    }

    [ContextMenu ("Reset Wrist")]
    private void ResetWristInternal ()
    {
        ResetWrist();
    }

    [ContextMenu("Materialize Wrist")]
    private void MaterializeWristInternal()
    {
        ResetWrist(true);
    }

    public void ResetWrist (bool useMaterializeEffect = false)
    {
        WristModel.SetActive(true);

		if (useMaterializeEffect)
		{
			MaterializeHelper.MaterializeItem(this, WristModel, wireframeMaterial, null, initialFrameColor, finalFrameColor,
									initialWireColor, finalWireColor, initialSolidTintColor, initialSolidEmissionColor, 1, 0.25f,
									0.5f, true, 0.25f, growSound);
		}
        
        if(WristOpen != null)
        {
            // The field is not cleared. Unity's null check reports the destroyed object as null
            // only after the end-of-frame destruction, so an OpenWrist call in the same frame
            // still hits the warning.
            Destroy(WristOpen);
        }

        isOpen = false;
    }
}
