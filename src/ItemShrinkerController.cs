/*
 * Pairs two shrinker stations: an item landing in one's collection zone is cloned and shrunk away
 * there, while the original is hidden, moved to the other station's spawn point and grown back.
 * Start links the first instance as the static garage shrinker and the second as its partner, each
 * pointing at the other. TransportInProgress on both sides blocks a new transfer until the current
 * one finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using LanlaLin;
using LanlaLin.Audio;

public class ItemShrinkerController : MonoBehaviour
{
	[SerializeField]
	private ItemShrinkerController destination;

	[SerializeField]
	private ItemCollectionZone itemCollectionZone;

	[SerializeField]
	private Transform itemSpawnPoint;

	[SerializeField]
	private float shrinkDuration = 1.0f;

	/// <summary>
	/// Set on both stations for a transfer; the receiver clears the sender's through Callback after
	/// growing, and its own after a further second.
	/// </summary>
	public bool TransportInProgress;

	private List<PickupableItem> itemsAdded = new List<PickupableItem>();
	/// <summary>
	/// Cached one-second wait used after each transfer before the receiver accepts new ones.
	/// </summary>
	private WaitForSeconds waitSeconds = new WaitForSeconds(1);
	private WaitForFixedUpdate waitFixedUpdate = new WaitForFixedUpdate();

	[SerializeField]
	private AudioSourceHelper lorvevelAudioSource;
	[SerializeField]
	private AudioClip audioClip;

	/// <summary>
	/// First instance to run Start; the second becomes its destination and vice versa.
	/// </summary>
	public static ItemShrinkerController garageItemShrinker;


	private void OnEnable()
	{
		itemCollectionZone.OnItemsInCollectionAdded += ItemAdded;
		itemCollectionZone.OnItemsInCollectionRemoved += ItemRemoved;
		lorvevelAudioSource.Clip = audioClip;
	}

    private void Start()
    {
        if(garageItemShrinker == null)
        {
            garageItemShrinker = this;
        }
        else if(garageItemShrinker != null && garageItemShrinker.Destination == null)
        {
            destination = garageItemShrinker;
            garageItemShrinker.Destination = this;
        }
        else
        {
            Debug.LogWarning("Too many ItemShrinkerControllers exist.  Only 2 are supported");
        }
    }

    public ItemShrinkerController Destination
    {
        get { return destination; }
        set { destination = value; }
    }

	private void OnDisable()
	{
		itemCollectionZone.OnItemsInCollectionAdded -= ItemAdded;
		itemCollectionZone.OnItemsInCollectionRemoved -= ItemRemoved;
	}

	private void ItemAdded(ItemCollectionZone zone, PickupableItem item)
	{
		// Requires both stations idle; items arriving during a transfer are ignored, not queued.
		if(destination != null && !destination.TransportInProgress && !TransportInProgress)
		{
			TransportInProgress = true;
			itemsAdded.Add (item);
			// The destination runs the transfer, so the coroutines run on the receiving station.
			destination.Transport(item.gameObject);
			lorvevelAudioSource.Play();
		}
	}

	private void ItemRemoved(ItemCollectionZone zone, PickupableItem item)
	{
		itemsAdded.Remove (item);
	}

	public void Transport(GameObject go)
	{
		TransportInProgress = true;

		// The clone stays at the sender to play the shrink, while the original object is the one
		// moved.
		GameObject shrinkDummy = Instantiate(go, go.transform.position, go.transform.rotation) as GameObject;
        HighlightableMeshController hlmc = shrinkDummy.GetComponent<HighlightableMeshController>();
        if(hlmc != null)
        {
            hlmc.enabled = false;
        }
		shrinkDummy.name = "ShrinkDummy";
		StartCoroutine(ShrinkRoutine(shrinkDummy));
		// Disabled so the clone doesn't act as a pickup item.
		shrinkDummy.GetComponent<PickupableItem>().enabled = false;
		StartCoroutine(TransportRoutine(go));
	}
	private IEnumerator ShrinkRoutine (GameObject shrinkDummy) {
		
		float timeRemaining = 0;

		Vector3 initialScale = shrinkDummy.transform.localScale;
		while(timeRemaining < shrinkDuration)
		{
			// Scale goes from the starting size toward 0.01; e.g. with duration 1 at time 0.5 it
			// is about halfway.
			shrinkDummy.transform.localScale = Vector3.Lerp(initialScale, Vector3.one * 0.01f,timeRemaining/shrinkDuration);
			timeRemaining += Time.deltaTime;
			yield return null;
		}

		yield return new WaitForEndOfFrame();

		// Moved to the origin, given one physics step, then deactivated and destroyed.
		shrinkDummy.transform.position = Vector3.zero;

		yield return waitFixedUpdate;
		shrinkDummy.SetActive(false);
		Destroy (shrinkDummy);
	}

	private IEnumerator TransportRoutine(GameObject go)
	{
		// Hidden before the move and shown again only after a fixed update.
		go.SetActive (false);
		yield return new WaitForSeconds (0.05f);
		go.transform.position = itemSpawnPoint.position;

		yield return waitFixedUpdate;

		go.SetActive(true);
		float timeRemaining = 0;

		Vector3 initialScale = go.transform.localScale;
		while(timeRemaining < shrinkDuration)
		{
			go.transform.localScale = Vector3.Lerp(Vector3.one * 0.01f, initialScale,timeRemaining/shrinkDuration);
			timeRemaining += Time.deltaTime;
			yield return null;
		}
		// Set exactly at the end since the loop can stop short of the full lerp.
		go.transform.localScale = initialScale;


		// Frees the sending station right away.
		destination.Callback();
		yield return waitSeconds;

		TransportInProgress = false;
	}

	public void Callback ()
	{
		TransportInProgress = false;

	}
}
