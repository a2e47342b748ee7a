/*
 * Replaces a fully eaten item with a new object by listening to the EdibleItem on the same
 * GameObject. Nothing is subscribed if either that component or the prefab is missing.
 */
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

//When an edible item is fully consumed, a different item is created at the mouth's position (minus an offset)
//with the scale of the original item
public class CreateObjectWhenEaten : MonoBehaviour
{
    private EdibleItem edibleItem;
    [SerializeField]
    private GameObject spawnedObjectPrefab;
    [SerializeField]
    private AudioClip spawnSound;
    [SerializeField]
    private Vector3 offset = new Vector3(0, 0, 0);

    #region Monobehaviour Functions

    private void OnEnable()
    {
        edibleItem = GetComponent<EdibleItem>();
        if (edibleItem != null && spawnedObjectPrefab != null)
        {
            edibleItem.OnFullyConsumed += OnFullyConsumed;
        }
    }

    private void OnDisable()
    {
        if (edibleItem != null)
        {
            edibleItem.OnFullyConsumed -= OnFullyConsumed;
        }
    }

    #endregion

    private void OnFullyConsumed(EdibleItem item, MouthController mouthController)
    {
        // Unsubscribing first makes the spawn happen once even if the event fires again; the later
        // removal in OnDisable then does nothing.
        edibleItem.OnFullyConsumed -= OnFullyConsumed;

        Vector3 spawnPos = mouthController.transform.position - offset;
        GameObject newObject = Instantiate(spawnedObjectPrefab, spawnPos, Quaternion.identity) as GameObject;
        newObject.transform.localScale = item.gameObject.transform.localScale;

        // The sound plays at this object's position, not at the spawn point.
        if(spawnSound != null)
            AudioManager.Instance.Play(spawnSound, transform.position, 1f, 1f);
    }
}
